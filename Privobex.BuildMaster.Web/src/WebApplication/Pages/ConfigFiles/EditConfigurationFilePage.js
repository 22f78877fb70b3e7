// The configuration file editor (BmInitializeEditConfigurationFilePage): the text of each template and instance;
// Save posts every text (i_<instance name>) with the version notes to the page's save method, which stores a new
// version of each one that changed.
function BmInitializeEditConfigurationFilePage(args) {
    function item(i) {
        i.contents = ko.observable(i.Contents || '');
        return i;
    }
    var vm = {
        args: args,
        name: args.ConfigurationFile_Name || args.FilePath_Text,
        path: args.FilePath_Text,
        description: args.Description_Text,
        templates: (args.Templates || []).map(item),
        instances: (args.Instances || []).map(item),
        notes: ko.observable(''),
        message: ko.observable(''),
        saving: ko.observable(false)
    };
    vm.save = function () {
        var data = { configFileId: args.ConfigurationFileId, notes: vm.notes(), releases: '' };
        vm.templates.concat(vm.instances).forEach(function (i) { data['i_' + i.Name] = i.contents(); });
        vm.saving(true);
        vm.message('Saving...');
        $.post(args.SaveConfigFileUrl, data)
            .done(function () { vm.message('Saved.'); vm.notes(''); })
            .fail(function (x) { vm.message('The file could not be saved: ' + x.statusText); })
            .always(function () { vm.saving(false); });
    };
    vm.restore = function (i) {
        $.post(args.RestoreInstanceUrl, { configurationFileId: args.ConfigurationFileId, instanceName: i.Name })
            .done(function () { window.location.reload(); })
            .fail(function (x) { vm.message('The instance could not be restored: ' + x.statusText); });
    };
    var roots = document.querySelectorAll('.bm-edit-configuration-file');
    ko.applyBindings(vm, roots[roots.length - 1]);
}
