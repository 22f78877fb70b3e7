// The release deployables picker (ReleaseDeployablesPicker.Init): a row per deployable of the application (its own
// and imported ones), included or not, in this release or from another release; the picks are kept as
// <ReleaseDeployables><ReleaseDeployable .../></ReleaseDeployables> in the hidden field the page reads.
var ReleaseDeployablesPicker = {
    Init: function (args) {
        var releasesOf = {};
        (args.applications || []).forEach(function (a) { releasesOf[a.applicationId] = a.releases; });
        function attr(name, value) {
            return ' ' + name + '="' + String(value).replace(/&/g, '&amp;').replace(/"/g, '&quot;').replace(/</g, '&lt;') + '"';
        }
        var vm = {
            deployables: (args.deployables || []).map(function (d) {
                return {
                    id: d.id,
                    name: d.name,
                    applicationId: d.applicationId,
                    applicationName: d.applicationName,
                    imported: d.applicationId !== args.applicationId,
                    releases: releasesOf[d.applicationId] || [],
                    included: ko.observable(!!d.inclusionTypeCode),
                    referencedReleaseNumber: ko.observable(d.referencedReleaseNumber || undefined)
                };
            })
        };
        vm.xml = ko.computed(function () {
            var xml = '<ReleaseDeployables>';
            vm.deployables.forEach(function (d) {
                if (!d.included() || (d.imported && !d.referencedReleaseNumber()))
                    return;
                var number = d.referencedReleaseNumber();
                xml += '<ReleaseDeployable' + attr('Deployable_Id', d.id);
                if (number)
                    xml += attr('Referenced_Application_Id', d.applicationId) + attr('Referenced_Release_Number', number);
                xml += ' />';
            });
            return xml + '</ReleaseDeployables>';
        });
        var field = $(args.hiddenStateField);
        vm.xml.subscribe(function (xml) { field.val(xml); });
        field.val(vm.xml());
        var host = (args.vueRootCssClass && document.getElementById(args.vueRootCssClass)) || document;
        var roots = host.querySelectorAll('.bm-release-deployables-picker');
        ko.applyBindings(vm, roots[roots.length - 1]);
    }
};
