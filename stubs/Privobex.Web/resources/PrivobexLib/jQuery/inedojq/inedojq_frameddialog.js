// Replacement for the maker's Privobex.Web library: the framed dialog its modal links open.
// $.inedojq_frameddialog(url, options) shows the page at url in a frame over this page;
// $.inedojq_frameddialog_close(options), called from inside the frame, removes it, then this page goes to
// redirectOnClose, reloads (refreshOnClose, or triggerRefresh from the closing page), or reloads the
// elements of partialRender.selector through the page's partial render (the whole page when an element
// is not found on either side).
(function ($) {
    var dialogs = [];

    $.inedojq_frameddialog = function (url, options) {
        options = $.extend({ width: 800, height: 500 }, options);
        var width = Math.min(options.width, $(window).width() - 20);
        var height = Math.min(options.height, $(window).height() - 20);
        var overlay = $('<div class="inedojq-frameddialog-overlay"></div>').css({
            position: 'fixed', left: 0, top: 0, right: 0, bottom: 0, background: 'rgba(0,0,0,0.4)', zIndex: 1000 + dialogs.length * 2
        });
        var box = $('<div class="inedojq-frameddialog"></div>').css({
            position: 'fixed', left: '50%', top: '50%', width: width, height: height, marginLeft: -width / 2, marginTop: -height / 2,
            background: '#fff', overflow: 'hidden', resize: options.resizable ? 'both' : 'none', zIndex: 1001 + dialogs.length * 2
        });
        $('<iframe frameborder="0"></iframe>').attr('src', url).css({ width: '100%', height: '100%', border: 0 }).appendTo(box);
        overlay.on('click', function () { $.inedojq_frameddialog_close(); });
        $('body').append(overlay, box);
        dialogs.push({ overlay: overlay, box: box, options: options });
        return false;
    };

    $.inedojq_frameddialog_close = function (closeOptions) {
        var dialog = dialogs.pop();
        if (!dialog)
            return;
        dialog.overlay.remove();
        dialog.box.remove();
        var options = $.extend({}, dialog.options, closeOptions);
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
    };
})(jQuery);
