// ReleasePicker's call: inedobmx_ReleasePicker(id) makes the release list a select2 (3.x) list whose releases carry
// their pipeline's name in its colour (data-wfnam, data-wfcol); choosing "Create..." (data-url, disabled so that it
// is never posted) goes to the release create page instead of selecting it.
function inedobmx_ReleasePicker(id) {
    var $select = $('#' + id);
    var $create = $select.find('option[data-url]').prop('disabled', false);
    var format = function (item) {
        var $option = $(item.element), name = $option.data('wfnam');
        var text = $('<span/>').text(item.text);
        if (!name)
            return text.html();
        var tag = $('<span class="pipeline-tag"/>').text(name)
            .css({ 'background-color': $option.data('wfcol') || '#888', color: '#fff', padding: '0 4px', 'margin-right': '4px' });
        return $('<span/>').append(tag, text).html();
    };
    $select.select2({ formatResult: format, formatSelection: format })
        .on('select2-selecting', function (e) {
            if ($create.length && e.val === $create.val()) {
                e.preventDefault();
                window.location.href = $create.data('url');
            }
        });
}
