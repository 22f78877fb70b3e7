// The repositories of a source control provider (BmMultipleRepositoryEditor): a row per repository, kept as the
// JSON array of { Name, RemoteUrl } in the hidden field the control reads back.
function BmMultipleRepositoryEditor(args) {
    function row(r) {
        return { Name: ko.observable(r.Name || ''), RemoteUrl: ko.observable(r.RemoteUrl || '') };
    }
    var vm = {
        urlLabel: args.RepositoryUrlLabel,
        repositories: ko.observableArray((args.repositories || []).map(row)),
        add: function () { vm.repositories.push(row({})); },
        remove: function (r) { vm.repositories.remove(r); }
    };
    var field = document.getElementById(args.hdnValueId);
    ko.computed(function () { field.value = ko.toJSON(vm.repositories); });
    var host = document.getElementById(args.editorId) || document;
    var roots = host.querySelectorAll('.bm-multiple-repository-editor');
    ko.applyBindings(vm, roots[roots.length - 1]);
}
