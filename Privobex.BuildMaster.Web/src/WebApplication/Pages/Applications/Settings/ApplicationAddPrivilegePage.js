// Add an application's privilege: roles and tasks chosen here fill the page's hidden fields ("R<id>,T<id>",
// environment id) that its Add button posts.
var ApplicationAddPrivilegePage = {
    Init: function (args) {
        var list = function (byId, prefix) {
            return $.map(byId, function (t, id) { return { token: prefix + id, name: t.name }; });
        };
        var vm = {
            roles: list(args.roles, 'R'),
            tasks: list(args.tasks, 'T'),
            environments: $.map(args.environments, function (name, id) { return { id: id, name: name }; }),
            selected: ko.observableArray(),
            environment: ko.observable()
        };
        vm.summary = ko.computed(function () {
            $('#' + args.ctlTasksId).val(vm.selected().join(','));
            $('#' + args.ctlEnvironmentScopeId).val(vm.environment() || '');
            if (vm.selected().length === 0)
                return 'Choose at least one role or task.';
            return (args.deny ? 'Restrict ' : 'Grant ')
                + $.map(vm.selected(), function (t) { return (t[0] === 'R' ? args.roles : args.tasks)[t.substring(1)].name; }).join(', ')
                + ' for ' + args.appName
                + ' in ' + (vm.environment() ? args.environments[vm.environment()] : 'all environments') + '.';
        });
        ko.applyBindings(vm, $('#' + args.lnkAddId)[0]);
    }
};
