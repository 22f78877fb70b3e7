// Replacement for the maker's Privobex.Web library: only what this product calls.
// AhValidation.Submit(element, argument): a list that posts back on change posts its page back, the list as the
// event's target.
var AhValidation = {
    Submit: function (element, argument) {
        if (window.__doPostBack)
            __doPostBack(element.name || element.id, argument || '');
        else
            $(element).closest('form').submit();
    }
};
