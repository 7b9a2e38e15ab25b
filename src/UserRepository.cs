/*
 * Gives typed access to the api/UserRoles endpoints for users and roles through HttpApiClient.
 * UsersQuery returns a DevExpress grid data source built from the absolute base URL, while the
 * other calls use relative paths. Deletions go through GET requests, and updates are posted with
 * http.OptionsClient and return Result wrappers.
 */
using DevExpress.Blazor;
using shared;
using templates;

namespace manager
{
    public class UserRepository
    {
        private readonly HttpApiClient http;
        public UserRepository(HttpApiClient http)
        {
            this.http = http;
        }
        public GridDevExtremeDataSource<User> UsersQuery() => new GridDevExtremeDataSource<User>(http.Http, new Uri($"{http.BaseUrl}api/UserRoles/Users"));
        public async Task<List<Role>> Roles() => await http.GetAsync<List<Role>>($"api/UserRoles/Roles");
        public async Task<List<User>> RoleUsers(string role) => await http.GetAsync<List<User>>($"api/UserRoles/RoleUsers/{role}");
        public async Task<User> User(string id) => await http.GetAsync<User>($"api/UserRoles/Users/{id}");
        public async Task<User> UserDelete(string id) => await http.GetAsync<User>($"api/UserRoles/UserDelete/{id}");
        public async Task<Result<User>> UserUpdate(User user) => await http.PostAsyncApi<User>($"api/UserRoles/UserUpdate", user, http.OptionsClient);
        public Task<Result> RoleDelete(string id) => http.GetAsync<Result>($"api/UserRoles/RoleDelete/{id}");
        public Task<Result<Role>> RoleUpdate(Role role) => http.PostAsyncApi<Role>($"api/UserRoles/RoleUpdate", role, http.OptionsClient);
    }
}
