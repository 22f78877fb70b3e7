// The template variable editor (TemplateVariableEditor.Init): a row per variable of a release template; the rows
// are kept as the JSON array of variables in the hidden field args.resultId the page reads when it saves.
var TemplateVariableEditor = {
    Init: function (args) {
        function row(v) {
            var r = {};
            for (var k in v) r[k] = v[k];
            r.Name = ko.observable(v.Name || '');
            r.Description = ko.observable(v.Description || '');
            r.InitialValue = ko.observable(v.InitialValue || '');
            r.ListValues = ko.observable((v.ListValues || []).join('\n'));
            r.Required = ko.observable(!!v.Required);
            r.Sensitive = ko.observable(!!v.Sensitive);
            r.ListRestrict = ko.observable(!!v.ListRestrict);
            r.ListMultiple = ko.observable(!!v.ListMultiple);
            r.PipelineStageNames = ko.observableArray(v.PipelineStageNames || []);
            return r;
        }
        var vm = {
            resultId: args.resultId,
            stageNames: args.stageNames,
            variables: ko.observableArray((args.variables || []).map(row)),
            add: function () { vm.variables.push(row({})); },
            remove: function (r) { vm.variables.remove(r); }
        };
        vm.json = ko.pureComputed(function () {
            return JSON.stringify(vm.variables().filter(function (r) { return r.Name().trim(); }).map(function (r) {
                var v = ko.toJS(r);
                v.Name = v.Name.trim();
                v.ListValues = v.ListValues.split('\n').map(function (s) { return s.trim(); }).filter(function (s) { return s; });
                return v;
            }));
        });
        var host = document.getElementById(args.varListId) || document;
        var roots = host.querySelectorAll('.bm-template-variable-editor');
        ko.applyBindings(vm, roots[roots.length - 1]);
    }
};
