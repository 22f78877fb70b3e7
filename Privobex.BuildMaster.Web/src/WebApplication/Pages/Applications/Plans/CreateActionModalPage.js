// The action search of the create-new-action pages: typing in the search box, or picking tags, lists the
// matching actions as the page's search handler renders them. The two pages name their values differently;
// a name a page does not give stays as written and starts with an underscore.
(function () {
    function pick(a, b) { return a.charAt(0) === '_' ? b : a; }
    var searchUrl = pick('__r_SearchActionsHandlerUrl_', '__r_searchUrl_');
    var applicationId = pick('__r_ApplicationId_', '__r_applicationId_');
    var planActionGroupId = pick('__r_PlanActionGroupId_', '__r_planActionGroupId_');
    var loadingImageUrl = pick('__r_ActiveImageUrl_', '__r_loadingImg_');

    var box = document.querySelector('#search-container .search-box');
    var clear = document.querySelector('#search-container .clear-search');
    var results = document.getElementById('search-results');
    var tags = document.querySelectorAll('#tag-filter .tag-container span');
    var timer = null;

    function selectedTags() {
        var names = [];
        for (var i = 0; i < tags.length; i++)
            if (tags[i].className.indexOf('selected') >= 0)
                names.push(tags[i].textContent);
        return names.join(',');
    }

    function search() {
        var args = 'applicationId=' + encodeURIComponent(applicationId) + '&planActionGroupId=' + encodeURIComponent(planActionGroupId)
            + '&searchTerms=' + encodeURIComponent(box.value) + '&tagsCsv=' + encodeURIComponent(selectedTags());
        results.innerHTML = '<img src="' + loadingImageUrl + '" alt="Loading" />';
        // One page's handler reads the query string, the other's the posted form: both carry the values.
        var xhr = new XMLHttpRequest();
        xhr.open('POST', searchUrl + (searchUrl.indexOf('?') >= 0 ? '&' : '?') + args);
        xhr.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
        xhr.onload = function () { results.innerHTML = xhr.responseText; };
        xhr.send(args);
    }

    function searchSoon() {
        clearTimeout(timer);
        timer = setTimeout(search, 300);
    }

    box.addEventListener('input', searchSoon);
    clear.addEventListener('click', function () { box.value = ''; search(); });
    for (var i = 0; i < tags.length; i++)
        tags[i].addEventListener('click', function () {
            this.className = this.className.indexOf('selected') >= 0 ? this.className.replace('selected', '').trim() : (this.className + ' selected').trim();
            search();
        });
})();
