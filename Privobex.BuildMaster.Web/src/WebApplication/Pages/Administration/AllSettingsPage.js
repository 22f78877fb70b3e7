// Advanced settings: every setting with its value; Save stores one (SaveSettingUrl), restart calls DataUrl.
var AdvancedSettingsPage = {
    Init: function (args) {
        var vm = {
            overviewUrl: args.OverviewUrl,
            restartStatus: ko.observable(''),
            settings: $.map(args.Model, function (s) {
                var value = Array.isArray(s.value) ? s.value.join(', ') : s.value;
                return $.extend({}, s, { value: ko.observable(value), status: ko.observable('') });
            }),
            save: function (s) {
                s.status('Saving...');
                $.ajax({ url: args.SaveSettingUrl, type: 'POST', contentType: 'application/json', data: JSON.stringify({ name: s.name, newValue: s.value() }) })
                    .done(function () { s.status('Saved.'); })
                    .fail(function (xhr) { s.status('Not saved: ' + (xhr.responseText || xhr.statusText)); });
            },
            restart: function () {
                vm.restartStatus('(restarting...)');
                $.post(args.DataUrl).always(function () { vm.restartStatus('(restarted)'); });
            }
        };
        ko.applyBindings(vm, $('.all-settings')[0]);
    }
};
