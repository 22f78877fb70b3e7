// Replacement for the maker's Privobex.Web library: the framed dialog its modal links open.
// $.inedojq_frameddialog(url, options) shows the page at url in a named frame, a jQuery UI dialog over this page
// ($('a').inedojq_frameddialog(options) opens its links so); the frame closes by $.inedojq_frameddialog_close(options),
// called from inside it, or by the frame's own .dialog('close') (parent.jQuery('iframe[name="' + window.name + '"]')),
// then this page goes to redirectOnClose, reloads (refreshOnClose, or triggerRefresh from the closing page), or
// reloads the elements of partialRender.selector through the page's partial render (the whole page when an element
// is not found on either side).
(function ($) {
    var dialogs = [], count = 0;

    $.inedojq_frameddialog = function (url, options) {
        options = $.extend({ width: 800, height: 500 }, options);
        var dialog = { options: options, closeOptions: {} };
        dialog.frame = $('<iframe frameborder="0"></iframe>').attr({ src: url, name: 'inedojq_frameddialog' + (++count) }).css({ width: '100%', border: 0, padding: 0 });
        dialog.frame.dialog({
            modal: true,
            resizable: !!options.resizable,
            width: Math.min(options.width, $(window).width() - 20),
            height: Math.min(options.height, $(window).height() - 20),
            close: function () {
                dialogs.splice($.inArray(dialog, dialogs), 1);
                dialog.frame.dialog('destroy').remove();
                afterClose($.extend({}, dialog.options, dialog.closeOptions));
            }
        });
        dialogs.push(dialog);
        return false;
    };

    $.fn.inedojq_frameddialog = function (options) {
        return this.on('click', function () { return $.inedojq_frameddialog(this.href, options); });
    };

    $.inedojq_frameddialog_close = function (closeOptions) {
        var dialog = dialogs[dialogs.length - 1];
        if (!dialog)
            return;
        dialog.closeOptions = closeOptions || {};
        dialog.frame.dialog('close');
    };

    function afterClose(options) {
        if (options.redirectOnClose)
            window.location.href = options.redirectOnClose;
        else if (options.refreshOnClose || options.triggerRefresh)
            window.location.reload();
        else if (options.partialRender) {
            $.each(options.partialRender.selector.split(','), function (i, selector) {
                if (!$(selector).length) {
                    window.location.reload();
                    return false;
                }
                $.ajax({ url: window.location.href, headers: { 'inedojq-partialrender': options.partialRender.headerArgs || selector.replace('#', '') } })
                    .done(function (html) {
                        if ($.trim(html))
                            $(selector).replaceWith(html);
                        else
                            window.location.reload();
                    });
            });
        }
    }
})(jQuery);
