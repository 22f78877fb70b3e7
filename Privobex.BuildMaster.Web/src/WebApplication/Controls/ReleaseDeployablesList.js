// The deployables of a release (ReleaseDeployablesListViewModel): read from the control's data method, again
// whenever the release picked in the page's release field changes.
function ReleaseDeployablesListViewModel(args) {
    var self = this;
    self.showManageLink = args.showManageLink;
    self.deployables = ko.observableArray([]);
    self.manageLink = ko.observable(null);
    self.loaded = ko.observable(false);
    self.message = ko.observable('');
    function load(releaseNumber) {
        if (!releaseNumber) {
            self.deployables([]);
            self.loaded(false);
            return;
        }
        $.post(args.getItemsHandlerUrl, { applicationId: args.applicationId, releaseNumber: releaseNumber, returnUrl: args.returnUrl || '' })
            .done(function (r) {
                self.message('');
                self.deployables(r.deployables || []);
                self.manageLink(r.manageLink);
                self.loaded(true);
            })
            .fail(function (x) { self.message('The deployables could not be read: ' + x.statusText); });
    }
    var field = args.releaseNumberClientId ? $('#' + args.releaseNumberClientId) : $();
    field.on('change', function () { load($(this).val()); });
    load(args.releaseNumber || field.val());
}
