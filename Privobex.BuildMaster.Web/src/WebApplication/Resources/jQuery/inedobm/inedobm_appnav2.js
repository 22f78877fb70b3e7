// The header's application navigator: $(hiddenInput).inedobm_appnav(options) with the options
// HeaderApplicationTab writes (getAppInfoFunctionUrl, favorites, applicationDisplayText,
// currentApplicationId, allApplicationsUrl, canCreateNewApplication). A button showing the current
// application opens a panel: a search box, the matching applications in their groups (favorites first),
// and links to all applications and to creating one.
(function ($) {
    function appUrl(id) {
        return '/applications/' + id + '/overview';
    }

    function renderItems(items) {
        var list = $('<ul></ul>').css({ listStyle: 'none', margin: 0, paddingLeft: '12px' });
        $.each(items || [], function (i, item) {
            var li = $('<li></li>').appendTo(list);
            if (item.children) {
                $('<strong></strong>').html(item.text).appendTo(li);
                li.append(renderItems(item.children));
            } else {
                $('<a></a>').attr('href', appUrl(item.id)).html(item.text).appendTo(li);
            }
        });
        return list;
    }

    $.fn.inedobm_appnav = function (options) {
        return this.each(function () {
            var input = $(this);
            var button = $('<a href="#" class="appnav-current"></a>').html(options.applicationDisplayText);
            var panel = $('<div class="appnav-panel"></div>').css({
                display: 'none', position: 'absolute', zIndex: 900, background: '#fff', color: '#000', border: '1px solid #ccc', padding: '6px', minWidth: '260px'
            });
            var search = $('<input type="text" placeholder="Search applications..." />').appendTo(panel);
            var results = $('<div class="appnav-results"></div>').appendTo(panel);
            var footer = $('<div class="appnav-links"></div>').appendTo(panel);
            $('<a></a>').attr('href', options.allApplicationsUrl).text('All applications').appendTo(footer);
            if (options.canCreateNewApplication)
                footer.append(' | ', $('<a></a>').attr('href', options.canCreateNewApplication).text('Create application'));
            input.after(button, panel);

            var pending = null;
            function load() {
                var term = search.val();
                $.getJSON(options.getAppInfoFunctionUrl, { searchTerm: term }, function (items) {
                    results.empty().append(renderItems((term ? [] : options.favorites || []).concat(items || [])));
                });
            }
            search.on('input', function () {
                clearTimeout(pending);
                pending = setTimeout(load, 250);
            });
            button.on('click', function () {
                panel.toggle();
                if (panel.is(':visible')) {
                    load();
                    search.focus();
                }
                return false;
            });
        });
    };
})(jQuery);
