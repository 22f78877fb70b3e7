// The action links' call: $.inedobm_actionhyperlink(url, options) runs the page action at url, then this page
// goes to redirectOnClose, reloads (refreshOnClose), or reloads the element of partialrender.selector through
// the page's partial render (the whole page when it is not found); a refused action shows its answer.
(function ($) {
    $.inedobm_actionhyperlink = function (url, options) {
        options = options || {};
        $.ajax({ url: url, cache: false })
            .done(function () {
                var partial = options.partialrender;
                if (options.redirectOnClose)
                    window.location.href = options.redirectOnClose;
                else if (options.refreshOnClose || (partial && !$(partial.selector).length))
                    window.location.reload();
                else if (partial) {
                    $.ajax({ url: window.location.href, headers: { 'inedojq-partialrender': partial.headerArgs || partial.selector.replace('#', '') } })
                        .done(function (html) {
                            if ($.trim(html))
                                $(partial.selector).replaceWith(html);
                            else
                                window.location.reload();
                        });
                }
            })
            .fail(function (xhr) {
                alert(xhr.responseText || xhr.statusText);
            });
    };
})(jQuery);
