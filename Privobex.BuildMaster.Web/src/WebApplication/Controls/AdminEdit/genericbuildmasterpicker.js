// The admin edit pickers: each Bm<PickerName>(args) fills the picker's template from the data methods in args.urls and
// runs the picker's edit when OK is pressed.
if (!window.$) {
    window.$ = function (f) {
        if (document.readyState !== 'loading') f();
        else document.addEventListener('DOMContentLoaded', f);
    };
}
(function () {
    function post(url, data, done, fail) {
        var xhr = new XMLHttpRequest();
        xhr.open('POST', url);
        xhr.setRequestHeader('Content-Type', 'application/json');
        xhr.onload = function () {
            if (xhr.status >= 200 && xhr.status < 300) done(xhr.responseText ? JSON.parse(xhr.responseText) : null);
            else fail(xhr.status + ' ' + xhr.statusText);
        };
        xhr.send(JSON.stringify(data || {}));
    }
    function fill(select, items) {
        select.innerHTML = '';
        for (var i = 0; i < items.length; i++) {
            var o = document.createElement('option');
            o.value = items[i].value;
            o.text = items[i].text;
            select.appendChild(o);
        }
        select.dispatchEvent(new Event('change'));
    }
    function map(list, value, text) {
        var r = [];
        for (var i = 0; i < (list || []).length; i++)
            r.push({ value: value(list[i]), text: text(list[i]) });
        return r;
    }

    function picker(parts, action) {
        return function (args) {
            var roots = document.querySelectorAll('.bm-admin-picker');
            var root = roots[roots.length - 1];
            var urls = args.urls;
            var field = function (name) { return root.querySelector('[name=' + name + ']'); };
            var show = function (name) { return root.querySelector('[data-show=' + name + ']'); };
            var message = function (text) { show('message').textContent = text; };
            var all = root.querySelectorAll('[data-part]');
            for (var i = 0; i < all.length; i++)
                all[i].style.display = parts.indexOf(all[i].getAttribute('data-part')) >= 0 ? '' : 'none';
            var has = function (part) { return parts.indexOf(part) >= 0; };
            var values = function () {
                return {
                    applicationId: field('applicationId').value,
                    releaseNumber: field('releaseNumber').value,
                    buildId: field('buildId').value,
                    buildNumber: field('buildId').selectedIndex >= 0 ? field('buildId').options[field('buildId').selectedIndex].text : '',
                    artifactName: field('artifactName').value,
                    executionId: field('executionId').value,
                    configurationFileId: field('configurationFileId').value,
                    instanceName: field('instanceName').value,
                    status: field('status').value
                };
            };

            field('applicationId').addEventListener('change', function () {
                var id = this.value;
                if (!id) return;
                if (has('release'))
                    post(urls.getReleases, { applicationId: id }, function (r) { fill(field('releaseNumber'), map(r, function (x) { return x.number; }, function (x) { return x.number + ' (' + x.status + ')'; })); }, message);
                if (has('configurationFile'))
                    post(urls.getConfigurationFiles, { applicationId: id }, function (r) { fill(field('configurationFileId'), map(r, function (x) { return x.id; }, function (x) { return x.name; })); }, message);
            });
            field('releaseNumber').addEventListener('change', function () {
                if (has('build') && this.value)
                    post(urls.getBuilds, { applicationId: field('applicationId').value, releaseNumber: this.value }, function (r) { fill(field('buildId'), map(r, function (x) { return x.id; }, function (x) { return x.number; })); }, message);
            });
            field('buildId').addEventListener('change', function () {
                if (has('artifact') && this.value)
                    post(urls.getArtifacts, { buildId: this.value }, function (r) { fill(field('artifactName'), map(r, function (x) { return x; }, function (x) { return x; })); }, message);
            });
            field('configurationFileId').addEventListener('change', function () {
                if (has('instance') && this.value)
                    post(urls.getConfigurationFileInstances, { configurationFileId: this.value }, function (r) { fill(field('instanceName'), map(r, function (x) { return x; }, function (x) { return x; })); }, message);
            });
            field('executionId').addEventListener('change', function () {
                post(urls.getExecution, { executionId: this.value }, function (x) {
                    show('execution').textContent = x ? x.application + ' ' + (x.release || '') + ' ' + (x.build || '') + ': ' + x.status + ' / ' + x.runState : 'not found';
                }, message);
            });
            root.querySelector('[data-go]').addEventListener('click', function () {
                action(urls, values(), function () { message('Done.'); }, message);
            });

            if (has('status'))
                fill(field('status'), map(args.statuses, function (x) { return x; }, function (x) { return x; }));
            fill(field('applicationId'), map(args.apps, function (x) { return x.id; }, function (x) { return x.applicationDisplayName; }));
        };
    }
    function call(name, keys) {
        return function (urls, v, done, fail) {
            var data = {};
            for (var i = 0; i < keys.length; i++) data[keys[i]] = v[keys[i]];
            post(urls[name], data, done, fail);
        };
    }

    window.BmBuildStatusPicker = picker(['application', 'release', 'build', 'status'], call('changeBuildStatus', ['buildId', 'status']));
    window.BmReleaseStatusPicker = picker(['application', 'release', 'status'], call('changeReleaseStatus', ['applicationId', 'releaseNumber', 'status']));
    window.BmExecutionStatusPicker = picker(['execution', 'status'], call('changeExecutionStatus', ['executionId', 'status']));
    window.BmPurgeBuildPicker = picker(['application', 'release', 'build'], call('purgeBuild', ['buildId']));
    window.BmPurgeBuildArtifactPicker = picker(['application', 'release', 'build', 'artifact'], call('purgeArtifact', ['buildId', 'artifactName']));
    window.BmPurgeReleasePicker = picker(['application', 'release'], call('purgeRelease', ['applicationId', 'releaseNumber']));
    window.BmPurgeConfigurationFilePicker = picker(['application', 'configurationFile'], call('purgeConfigurationFile', ['configurationFileId']));
    window.BmPurgeConfigurationFileInstancePicker = picker(['application', 'configurationFile', 'instance'], call('purgeConfigurationFileInstance', ['configurationFileId', 'instanceName']));
    window.BmUploadBuildArtifactPicker = picker(['application', 'release', 'build'], function (urls, v) {
        window.location.href = '/administration/edit/upload-build-artifact?ApplicationId=' + encodeURIComponent(v.applicationId)
            + '&ReleaseNumber=' + encodeURIComponent(v.releaseNumber) + '&BuildNumber=' + encodeURIComponent(v.buildNumber);
    });
})();
