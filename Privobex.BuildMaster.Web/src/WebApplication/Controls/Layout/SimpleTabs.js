// The tabs of a SimpleTabs block (SimpleTabs.Init): the current tab's contents are shown and the others hidden; a
// heading clicked becomes the current tab.
var SimpleTabs = {
    Init: function (args) {
        var root = $(args.selector);
        var headings = root.find('> ul > li');
        function show(id) {
            headings.removeClass('current-tab').filter('[data-id="' + id + '"]').addClass('current-tab');
            root.children('.simple-tab').hide().filter('[data-id="' + id + '"]').show();
        }
        headings.on('click', function (e) {
            e.preventDefault();
            show($(this).attr('data-id'));
        });
        show(headings.filter('.current-tab').attr('data-id') || '0');
    }
};
