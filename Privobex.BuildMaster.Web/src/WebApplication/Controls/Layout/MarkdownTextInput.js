// The Markdown input (MarkdownTextInput.Init): opening the Preview tab renders the text typed in the Text tab
// through the control's preview method into the preview host.
var MarkdownTextInput = {
    Init: function (args) {
        function byId(id) {
            return document.getElementById(id) || document.querySelector('[id$="_' + id + '"]');
        }
        var preview = byId(args.PreviewHostId);
        // a text box given no id is the one in the same tabs as the preview
        var input = args.InputId && byId(args.InputId);
        for (var p = preview; p && !input; p = p.parentElement)
            input = p.querySelector('textarea');
        var vm = { message: ko.observable('') };
        $(byId(args.PreviewTabHeadingId)).on('click', function () {
            $.post(args.GetPreviewUrl, { input: input ? input.value : '' })
                .done(function (html) { preview.innerHTML = html; vm.message(''); })
                .fail(function (x) { vm.message('The preview could not be made: ' + x.statusText); });
        });
        var roots = document.querySelectorAll('.bm-markdown-text-input');
        ko.applyBindings(vm, roots[roots.length - 1]);
    }
};
