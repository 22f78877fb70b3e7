// The variable editor: the name, value, sensitivity and scope the user enters are kept as JSON in the hidden
// field the page reads when its Save button posts back.
var CreateOrEditVariablePage = {
    Init: function (args) {
        var d = args.data || {};
        var vm = {
            error: args.error,
            hiddenFieldName: args.hiddenFieldName,
            hideScope: args.hideScope,
            appContext: args.appContext,
            environments: args.environments,
            roles: args.roles,
            servers: args.servers,
            appGroups: args.appGroups,
            apps: args.apps,
            deployables: args.deployables,
            name: ko.observable(d.name || ''),
            value: ko.observable(d.value || ''),
            sensitive: ko.observable(!!d.sensitive),
            environmentId: ko.observable(d.environmentId),
            roleId: ko.observable(d.roleId),
            serverId: ko.observable(d.serverId),
            applicationGroupId: ko.observable(d.applicationGroupId),
            applicationId: ko.observable(d.applicationId),
            deployableId: ko.observable(d.deployableId)
        };
        vm.json = ko.pureComputed(function () {
            return JSON.stringify({
                name: vm.name(),
                value: vm.value(),
                sensitive: vm.sensitive(),
                evaluateVariables: !!d.evaluateVariables,
                environmentId: vm.environmentId() || null,
                roleId: vm.roleId() || null,
                serverId: vm.serverId() || null,
                applicationGroupId: vm.applicationGroupId() || null,
                applicationId: vm.applicationId() || null,
                deployableId: vm.deployableId() || null
            });
        });
        var roots = document.querySelectorAll('.bm-variable-editor');
        ko.applyBindings(vm, roots[roots.length - 1]);
    }
};
