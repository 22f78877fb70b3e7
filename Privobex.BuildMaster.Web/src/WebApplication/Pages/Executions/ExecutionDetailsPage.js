// The execution's log tree (BmOtterScriptExecutionDetailsPage.Init, written in the first scope): a scope's heading
// shows or hides its entries and inner scopes; a scope whose entries were not sent with the page (a collapsed one)
// reads them from the page's data method (dataGetter: executionId, scopeSequence) when first shown.
var BmOtterScriptExecutionDetailsPage = {
    Init: function (args) {
        $(function () {
            var $list = $('.execution-details-list');
            $list.find('li.collapsed').children('div').hide();
            $list.on('click', 'h1.expandable', function () {
                var $scope = $(this).parent('li');
                var $entries = $scope.children('.template-container');
                $scope.toggleClass('collapsed');
                $scope.children('div').toggle(!$scope.hasClass('collapsed'));
                if ($scope.hasClass('collapsed') || $entries.children().length)
                    return;
                $.post(args.dataGetter, { executionId: args.executionId, scopeSequence: $scope.data('scopeseq') }, null, 'json')
                    .done(function (entries) {
                        var $pre = $('<pre/>');
                        $.each(entries, function (i, e) {
                            $pre.append($('<span/>').addClass(e.cssClass).attr('id', 'S' + e.scopeSeq + '.' + e.seq).text(e.text), '<br/>');
                        });
                        $entries.append($('<div class="log-entry-container"/>').append($pre));
                    });
            });
        });
    }
};
