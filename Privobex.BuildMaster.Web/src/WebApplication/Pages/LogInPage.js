// The log-in page's script: "Log In as Admin/Admin" (#auto-login, shown while the default account still works)
// fills the form with that account and posts it as the Log In button does.
$(function () {
    $('#auto-login').click(function () {
        $('#login-user').val('Admin');
        $('#login-password').val('Admin');
        __doPostBack('login-button', '');
        return false;
    });
});
