// Stand-in for the API server's sign-in: one user from appsettings.json ("Manager"), a plain
// login form, and a cookie naming the signed-in user. Not a real identity service.
using System.Net;
using shared;
using templates;

namespace api
{
    public class Account
    {
        public const string Cookie = "manager_session";
        readonly string login, password, name, pin;

        public Account(IConfiguration section)
        {
            login = section["Login"];
            password = section["Password"];
            name = section["Name"];
            pin = section["PIN"];
        }

        public bool Check(string login, string password) => login == this.login && password == this.password;

        public bool Logged(HttpRequest request) => request.Cookies[Cookie] == login;

        public UserView User(HttpRequest request) => Logged(request)
            ? new UserView { Logged = true, Name = name }
            : new UserView { Logged = false };

        /// <summary>An action that takes a PIN goes on only with the configured PIN; else code 401.</summary>
        public Result CheckPin(string pin) => pin == this.pin ? new Result() : new Result(401, "Неверный PIN");

        public void SignIn(HttpResponse response) =>
            response.Cookies.Append(Cookie, login, new CookieOptions { HttpOnly = true, SameSite = SameSiteMode.Lax, Path = "/" });

        public void SignOut(HttpResponse response) => response.Cookies.Delete(Cookie, new CookieOptions { Path = "/" });
    }

    public static class AccountEndpoints
    {
        const string Page = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Вход</title></head><body style=\"font-family:sans-serif\">{0}</body></html>";

        public static void MapAccount(this WebApplication app, Account account)
        {
            app.MapGet("/Account/Blank", () => Results.Content(string.Format(Page, ""), "text/html"));
            app.MapGet("/Account/SuccessLogin", () => Results.Content(string.Format(Page, "<p>Вход выполнен</p>"), "text/html"));
            app.MapGet("/Account/Login", (string ReturnUrl) => Results.Content(string.Format(Page, form(ReturnUrl, null)), "text/html"));
            app.MapPost("/Account/Login", async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                var returnUrl = form["ReturnUrl"].ToString();
                if (!account.Check(form["Login"], form["Password"]))
                    return Results.Content(string.Format(Page, AccountEndpoints.form(returnUrl, "Неверный логин или пароль")), "text/html");
                account.SignIn(context.Response);
                return Results.Redirect(returnUrl.StartsWith("/") ? returnUrl : "/Account/SuccessLogin");
            });
        }

        static string form(string returnUrl, string error) =>
            (error == null ? "" : $"<p style=\"color:red\">{WebUtility.HtmlEncode(error)}</p>") +
            "<form method=\"post\" action=\"/Account/Login\">" +
            $"<input type=\"hidden\" name=\"ReturnUrl\" value=\"{WebUtility.HtmlEncode(returnUrl ?? "/Account/SuccessLogin")}\">" +
            "<p><label>Логин<br><input name=\"Login\" id=\"Login\"></label></p>" +
            "<p><label>Пароль<br><input name=\"Password\" id=\"Password\" type=\"password\"></label></p>" +
            "<button type=\"submit\" id=\"submit\">Войти</button></form>";
    }
}
