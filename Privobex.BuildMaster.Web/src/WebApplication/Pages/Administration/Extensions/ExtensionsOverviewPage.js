// Extensions: the installed ones as the page gives them, then the gallery's view of them (GetExtensionsAsync).
var ExtensionsOverviewPage = {
    GalleryUrl: '/0x44/Privobex.BuildMaster.Web/Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions.ExtensionsOverviewPage/GetExtensionsAsync',
    Init: function (args) {
        var vm = {
            installed: ko.observableArray(args.installedExtensions),
            available: ko.observableArray(),
            warnings: ko.observableArray(),
            error: ko.observable(''),
            loading: ko.observable(true)
        };
        ko.applyBindings(vm, $('.extensions-overview')[0]);
        $.getJSON(ExtensionsOverviewPage.GalleryUrl)
            .done(function (data) {
                if (data.error) {
                    vm.error(data.error);
                    return;
                }
                vm.installed(data.installed);
                vm.available(data.available);
                vm.warnings(data.warnings);
            })
            .fail(function (xhr) { vm.error(xhr.responseText || xhr.statusText); })
            .always(function () { vm.loading(false); });
    }
};
