// ColorPicker's call: $('#id').ColorPicker() puts the browser's colour chooser beside the text box; a colour
// chosen there is written into the box as #rrggbb, and the box's colour shows in the chooser.
$.fn.ColorPicker = function () {
    return this.each(function () {
        var $text = $(this);
        var $chooser = $('<input type="color" />').insertAfter($text);
        var show = function () {
            if (/^#[0-9a-f]{6}$/i.test($text.val()))
                $chooser.val($text.val());
            else if (/^#[0-9a-f]{3}$/i.test($text.val()))
                $chooser.val($text.val().replace(/[0-9a-f]/gi, '$&$&'));
        };
        show();
        $text.on('change', show);
        $chooser.on('input change', function () { $text.val($chooser.val()); });
    });
};
