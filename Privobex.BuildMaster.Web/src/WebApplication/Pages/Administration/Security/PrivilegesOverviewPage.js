// Privileges of a user directory: listed from pageDataMethod (GetData), deleted through deletePrivilegeMethod.
var BmPrivilegesOverviewPage = {
    Init: function (args) {
        var vm = {
            userDirectories: args.userDirectories,
            directoryId: ko.observable(args.activeDirectoryId),
            privileges: ko.observableArray(args.initialData),
            addUrl: function (deny) {
                return args.addPrivilegeUrl + '?' + $.param({ Deny: deny, DirectoryId: vm.directoryId() });
            },
            load: function () {
                $.getJSON(args.pageDataMethod, { directoryId: vm.directoryId() }, vm.privileges);
            },
            remove: function (scope) {
                if (confirm('Delete this privilege?'))
                    $.post(args.deletePrivilegeMethod, { privilegeId: scope.Id, directoryId: vm.directoryId() }, vm.privileges, 'json');
            }
        };
        vm.directoryId.subscribe(vm.load);
        ko.applyBindings(vm, $('.privileges-overview')[0]);
        // the list is read once more from the server, as after a change of directory
        vm.load();
    }
};
