// The variable prompt (VariableTemplate.Init): one field per template variable; the values entered are kept as
// JSON ({ name: value }, a list's values one a line) in the hidden field <control id>_result the page reads.
var VariableTemplate = {
    Init: function (args) {
        var variables = (args.variables || []).map(function (v) {
            var list = v.ahlist || {};
            var initial = v.definitionValue != null ? v.definitionValue : (v.defaultValue || '');
            var kind = v.type === 'select' ? 'select' : list.listMultiple ? 'multiple' : list.listRestrict ? 'select' : 'text';
            var item = {
                name: v.name,
                description: v.description || v.name,
                required: v.required,
                sensitive: v.sensitive,
                kind: kind,
                options: ko.observableArray(v.type === 'select' ? v.allowedValues : (list.staticValues || []).slice()),
                value: ko.observable(initial),
                selected: ko.observableArray(initial ? initial.split('\n') : []),
                error: ko.observable('')
            };
            if (list.listSourceXml && list.listSourceUrl) {
                $.ajax({ url: list.listSourceUrl, type: 'POST', data: list.listSourceXml, contentType: 'text/plain', dataType: 'json' })
                    .done(function (r) {
                        if (r.error) item.error(r.error);
                        else item.options(item.options().concat(r.values || []));
                        if (item.kind === 'select' && initial) item.value(initial);
                    })
                    .fail(function (x) { item.error(x.statusText); });
            }
            return item;
        });
        var vm = {
            resultName: args.controlId + '_result',
            variables: variables,
            json: ko.pureComputed(function () {
                var result = {};
                variables.forEach(function (v) { result[v.name] = v.kind === 'multiple' ? v.selected().join('\n') : (v.value() || ''); });
                return JSON.stringify(result);
            })
        };
        var host = document.getElementById(args.controlId) || document;
        var roots = host.querySelectorAll('.bm-variables-prompt');
        ko.applyBindings(vm, roots[roots.length - 1]);
    }
};
