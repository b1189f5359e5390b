/*
 * Exercises the running site end to end over HTTP: tests sign up or log in, post forms, then check
 * redirect targets, page text or the JSON that Admin/SearchResult returns. The client keeps
 * cookies but does not follow redirects, so a logged-in session carries across calls while each
 * redirect's Location header can be asserted. Each test has its own random first name, so searches
 * by it see only that test's guests.
 */
using System.Text;
using System.Text.Json;
using Xunit;

// Talks HTTP to the app that start.sh serves.
public class CalmebexTests
{
    readonly HttpClient client = NewClient();
    /// <summary>
    /// xUnit builds a new instance per test, so this name (G plus 12 hex digits) and the client's
    /// cookies are fresh for each test.
    /// </summary>
    readonly string name = "G" + Guid.NewGuid().ToString("N").Substring(0, 12);

    /// <summary>
    /// Also called on its own to act as a visitor with no session.
    /// </summary>
    static HttpClient NewClient() =>
        new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri("http://127.0.0.1:8046/") };

    static Task<HttpResponseMessage> Post(HttpClient client, string path, params (string, string)[] fields) =>
        client.PostAsync(path, new FormUrlEncodedContent(fields.Select(f => KeyValuePair.Create(f.Item1, f.Item2))));

    /// <summary>
    /// Signs up, logs in with the admin account and posts the guest form as multipart data; photo
    /// becomes the uploaded file's bytes and file its name, so a test can check the stored copy.
    /// </summary>
    async Task<HttpResponseMessage> AddGuest(string email, string photo = "photo", string file = "photo.png")
    {
        await SignUp(firstname: "Admin");
        await LogIn("admin@hotel.example", "admin");
        var form = new MultipartFormDataContent();
        foreach (var (field, value) in new[] { ("firstname", name), ("lastname", "Lee"), ("email", email), ("password", "pw"), ("address", "Old Town"), ("mobile", "123"), ("cnic", "42"), ("sex", "F") })
            form.Add(new StringContent(value), field);
        form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(photo)), "photo", file);
        return await client.PostAsync("Admin/AddGuest", form);
    }

    /// <summary>
    /// Answers with one guest as a JSON object, or an empty string when none has this test's name,
    /// as the tests below expect.
    /// </summary>
    Task<string> Search() => client.GetStringAsync("Admin/SearchResult?firstname=" + name);

    Task<HttpResponseMessage> SignUp(string lastname = "Lee", string firstname = null) =>
        Post(client, "Home/successfulsignup", ("firstname", firstname ?? name), ("lastname", lastname), ("email", name + "@x.org"), ("password", "pw"), ("address", "Town"), ("mobile", "123"), ("cnic", "42"), ("sex", "F"));

    Task<HttpResponseMessage> LogIn(string email, string password) => Post(client, "Home/successfullogin", ("email", email), ("password", password));

    Task<HttpResponseMessage> Book(string from, string to) => Post(client, "Home/bookroom", ("room_id", "Room No. 2"), ("date_f", from), ("date_t", to));

    [Fact]
    public async Task AddGuest_saves_photo_and_SearchResult_returns_guest_to_admin_only()
    {
        // The dotted upload name my.photo.png must be replaced by an img_ name that keeps the .png
        // ending.
        var response = await AddGuest("a@x.org", name, "my.photo.png");
        Assert.EndsWith("/Admin", response.Headers.Location.ToString());
        var guest = JsonDocument.Parse(await Search()).RootElement;
        Assert.Equal("a@x.org", guest.GetProperty("email").GetString());
        Assert.Equal(123, guest.GetProperty("mobile").GetInt32());
        var path = guest.GetProperty("path").GetString();
        Assert.Matches(@"^~/Content/img_\w+\.png$", path);
        // A second upload with other bytes must not overwrite the first file: the stored path,
        // minus its leading ~/, still serves the first photo's bytes, which are the name.
        await AddGuest("b@x.org");
        Assert.Equal(name, await client.GetStringAsync(path.Substring(2)));
        Assert.EndsWith("/Admin", (await AddGuest("c@x.org", file: "photo")).Headers.Location.ToString());
        // A client with no session cookie is sent to the login page instead of getting data.
        Assert.EndsWith("/Home/login", (await NewClient().GetAsync("Admin/SearchResult?firstname=" + name)).Headers.Location.ToString());
    }

    [Fact]
    public async Task update_Guest_changes_email()
    {
        await AddGuest("a@x.org");
        var id = JsonDocument.Parse(await Search()).RootElement.GetProperty("Id").GetInt32();
        await Post(client, "Admin/update_Guest", ("Id", id.ToString()), ("firstname", name), ("lastname", "Lee"), ("email", "b@x.org"), ("address", "Town"), ("mobile", "123"), ("cnic", "42"));
        Assert.Contains("\"email\":\"b@x.org\"", await Search());
        // Without Id the update fails and redirects to Admin/Update, which shows the failure
        // message.
        var failed = await Post(client, "Admin/update_Guest", ("firstname", name), ("lastname", "Lee"), ("email", "c@x.org"), ("address", "Town"), ("mobile", "123"), ("cnic", "42"));
        Assert.EndsWith("/Admin/Update", failed.Headers.Location.ToString());
        Assert.Contains("Guest is not successfully Updated.", await client.GetStringAsync("Admin/Update"));
    }

    [Fact]
    public async Task DeleteGuest_removes_guest()
    {
        await AddGuest("a@x.org");
        await client.GetAsync("Admin/DeleteGuest?firstname=" + name);
        Assert.Equal("", await Search());
        // Deleting a name that is already gone redirects to the guest list with a failure message.
        Assert.EndsWith("/Admin/View_Guest", (await client.GetAsync("Admin/DeleteGuest?firstname=" + name)).Headers.Location.ToString());
        Assert.Contains("Guest is not successfully deleted.", await client.GetStringAsync("Admin/View_Guest"));
    }

    [Fact]
    public async Task AddGuest_with_empty_field_goes_back_to_Add_and_stores_nothing()
    {
        var response = await AddGuest("");
        Assert.EndsWith("/Admin/Add", response.Headers.Location.ToString());
        Assert.Equal("", await Search());
    }

    [Fact]
    public async Task Api_route_is_answered_by_Web_API()
    {
        // Web API's unmatched-route message shows its routes are tried before the MVC default
        // route, which would also match api/rooms.
        var response = await client.GetAsync("api/rooms");
        Assert.Contains("No HTTP resource was found", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Signup_then_login_shows_profile()
    {
        await SignUp();
        var profile = await (await LogIn(name + "@x.org", "pw")).Content.ReadAsStringAsync();
        foreach (var shown in new[] { name + " Lee", "email: " + name + "@x.org", "mobile: 123", "address: Town", "cnic: 42" })
            Assert.Contains(shown, profile);
    }

    [Fact]
    public async Task Login_with_wrong_password_goes_back_to_login()
    {
        await SignUp();
        Assert.EndsWith("/Home/login", (await LogIn(name + "@x.org", "wrong")).Headers.Location.ToString());
    }

    [Fact]
    public async Task Signup_with_empty_field_goes_back_to_signup_and_stores_no_user()
    {
        // The empty lastname sends the user back to signup; the login that follows must fail,
        // showing nothing was stored.
        Assert.EndsWith("/Home/signup", (await SignUp("")).Headers.Location.ToString());
        Assert.EndsWith("/Home/login", (await LogIn(name + "@x.org", "pw")).Headers.Location.ToString());
    }

    [Fact]
    public async Task Book_lists_rooms_by_category()
    {
        var page = await client.GetStringAsync("Home/book");
        // Each category's label must be followed, through nothing but option elements, by that
        // room's option.
        foreach (var (category, room) in new[] { ("Single Bed", 1), ("Double_Bed", 3), ("Family_Bed", 4), ("Type_1", 5), ("Type_2", 6) })
            Assert.Matches($@"label=""{category}"">\s*(<option>.*</option>\s*)*<option>Room No. {room}</option>", page);
    }

    [Fact]
    public async Task Booking_logged_out_shows_login_page()
    {
        await SignUp();
        // A fresh client books without a session and gets the login page itself, not a redirect.
        var page = await (await Post(NewClient(), "Home/bookroom", ("room_id", "Room No. 2"), ("date_f", "10/01/2030"), ("date_t", "12/01/2030"))).Content.ReadAsStringAsync();
        Assert.Contains("You should login First to book room", page);
        Assert.Contains("<h1>Log in</h1>", page);
    }

    [Fact]
    public async Task Booking_bills_the_nights_and_refuses_overlapping_dates()
    {
        // A random far-off year keeps earlier runs' bookings of Room No. 2 from overlapping these
        // dates, which are day/month/year.
        var year = Random.Shared.Next(2100, 9000);
        await SignUp();
        await LogIn(name + "@x.org", "pw");
        await Book($"30/01/{year}", $"02/02/{year}");
        var page = await client.GetStringAsync("Home/book");
        Assert.Contains("Room No. 2 is successfully booked", page);
        // 30 January to 2 February is three nights (30, 31, 1), and the page must show a total of
        // 300.
        Assert.Contains("Your total bill is300", page);
        // 1 to 3 February overlaps the night of 1 February, so this booking must be refused.
        await Book($"01/02/{year}", $"03/02/{year}");
        Assert.Contains("Room is already booked.", await client.GetStringAsync("Home/book"));
    }

    [Theory]
    [InlineData("Home/Index"), InlineData("Home/about"), InlineData("Home/contact"), InlineData("Home/view"), InlineData("Home/bill")]
    public async Task Page_opens(string path)
    {
        Assert.Contains("<h1>", await client.GetStringAsync(path));
    }

    [Fact]
    public async Task Admin_signin_shows_admin_page()
    {
        await SignUp();
        var page = await (await LogIn("admin@hotel.example", "admin")).Content.ReadAsStringAsync();
        Assert.Contains("<h1>Admin</h1>", page);
    }

    [Fact]
    public async Task View_Guest_lists_guest_whose_UpdateGuest_link_fills_Update_form()
    {
        await AddGuest("a@x.org");
        var id = JsonDocument.Parse(await Search()).RootElement.GetProperty("Id").GetInt32();
        // With (?s) the lazy .*? spans lines and stops at the first Update link after this guest's
        // row, whose photo src has ~ resolved to /.
        var row = System.Text.RegularExpressions.Regex.Match(await client.GetStringAsync("Admin/View_Guest"),
            $@"(?s)src=""/Content/img_\w+.png""[^<]*</td>\s*<td>{name} Lee</td>.*?href=""([^""]+)"">Update<");
        Assert.True(row.Success);
        var form = await client.GetStringAsync(row.Groups[1].Value);
        // The link must open the update form already filled with this guest's Id, name, email and
        // mobile.
        foreach (var value in new[] { $@"name=""Id"" value=""{id}""", $@"value=""{name}""", @"value=""a@x.org""", @"value=""123""" })
            Assert.Contains(value, form);
    }
}
