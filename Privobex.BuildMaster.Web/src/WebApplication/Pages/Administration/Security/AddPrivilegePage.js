// Add privilege: roles and tasks chosen here fill the page's hidden fields ("R<id>,T<id>", "A<id>"/"G<id>",
// environment id) that its Add button posts.
var AddPrivilegePage = {
    Init: function (args) {
        var list = function (byId, prefix) {
            return $.map(byId, function (t, id) { return { token: prefix + id, name: t.Item1 }; });
        };
        var scopes = [];
        $.each(args.appsOrganizedByGroups, function (groupId, g) {
            scopes.push({ token: 'G' + groupId, name: 'Group: ' + g.Item1 });
        });
        $.each(args.allApplicationsById, function (id, a) {
            scopes.push({ token: 'A' + id, name: a.Item1 });
        });
        var vm = {
            roles: list(args.allRolesById, 'R'),
            tasks: list(args.allTasksById, 'T'),
            applicationScopes: scopes,
            environments: $.map(args.allEnvironmentsById, function (name, id) { return { id: id, name: name }; }),
            selected: ko.observableArray(),
            applicationScope: ko.observable(),
            environment: ko.observable()
        };
        var name = function (items, token) { return $.grep(items, function (i) { return i.token === token; })[0].name; };
        vm.summary = ko.computed(function () {
            $('#' + args.finalTaskId).val(vm.selected().join(','));
            $('#' + args.finalAppScopeId).val(vm.applicationScope() || '');
            $('#' + args.finalEnvScopeId).val(vm.environment() || '');
            if (vm.selected().length === 0)
                return 'Choose at least one role or task.';
            return (args.deny ? 'Restrict ' : 'Grant ')
                + $.map(vm.selected(), function (t) { return name(t[0] === 'R' ? vm.roles : vm.tasks, t); }).join(', ')
                + ' for ' + (vm.applicationScope() ? name(scopes, vm.applicationScope()) : 'all applications')
                + ' in ' + (vm.environment() ? args.allEnvironmentsById[vm.environment()] : 'all environments') + '.';
        });
        ko.applyBindings(vm, $('#' + args.summaryId)[0]);
    }
};
