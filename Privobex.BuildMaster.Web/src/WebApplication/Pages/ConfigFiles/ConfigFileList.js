// The configuration files of an application (BmConfigFileList_Init): read from the list's data method, with or
// without the inactive ones.
function BmConfigFileList_Init(args) {
    var vm = {
        args: args,
        files: ko.observableArray([]),
        includeInactive: ko.observable(false),
        loaded: ko.observable(false),
        message: ko.observable('')
    };
    function load() {
        $.post(args.configFilesJsonUrl, { applicationId: args.applicationId, includeInactive: vm.includeInactive() })
            .done(function (r) { vm.files(r.configurationFiles || []); vm.loaded(true); vm.message(''); })
            .fail(function (x) { vm.message('The configuration files could not be read: ' + x.statusText); });
    }
    vm.includeInactive.subscribe(load);
    ko.applyBindings(vm, document.getElementById(args.tableId));
    load();
}
