// SortableStyledTable's call: $('#table').inedobm_sortableex(url, { identifiers, ajaxData, items, handle }) lets the
// table's rows (items, dragged by handle) be moved (jQuery UI sortable); a row dropped at another place posts its
// identifier (id), the identifier of the row that was at that place (swappedId) and the place (idx), with ajaxData,
// to url; a refused move shows its answer, and the page is read again.
(function ($) {
    $.fn.inedobm_sortableex = function (url, options) {
        return this.each(function () {
            var ids = (options.identifiers || []).slice(), from;
            $(this).sortable({
                items: options.items,
                handle: options.handle,
                start: function (e, ui) { from = ui.item.index(); },
                update: function (e, ui) {
                    var to = ui.item.index(), id = ids[from], swappedId = ids[to];
                    ids.splice(to, 0, ids.splice(from, 1)[0]);
                    $.post(url, $.extend({ id: id, swappedId: swappedId, idx: to }, options.ajaxData))
                        .fail(function (x) {
                            alert(x.responseText || x.statusText);
                            window.location.reload();
                        });
                }
            });
        });
    };
})(jQuery);
