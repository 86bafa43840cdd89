/*
 * Drives the BuyApp web service end to end over HTTP. Each test posts form fields to one method,
 * takes the text of the XML reply and parses it as JSON. The helpers create fresh stores and
 * offers on every run, and random mobiles, user ids and titles keep tests from seeing each other's
 * rows. The assertions expect seeded data: three towns, malls 1 and 2 in town 1 and mall 3 in town
 * 2, and three ads, one of them in town 2.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Xunit;

/// <summary>
/// Calls the running service (scripts/test.sh starts it) over HTTP as the Sabad app does: a form POST to
/// BuyApp.asmx/Method, whose XML string holds the JSON answer.
/// </summary>
public class BuyAppTests
{
    /// <summary>
    /// The trailing slash in the base address matters: with it, a relative method name such as
    /// "TownList" resolves to ".../BuyApp.asmx/TownList". Without it, the name would replace the
    /// "BuyApp.asmx" segment.
    /// </summary>
    static readonly HttpClient Http = new()
    {
        BaseAddress = new Uri($"http://127.0.0.1:{Environment.GetEnvironmentVariable("SABAD_PORT") ?? "8080"}/BuyApp.asmx/")
    };

    static async Task<string> Call(string method, params (string Name, object Value)[] args)
    {
        // Values are formatted with the invariant culture, so numbers such as -1 or 850000 go out
        // in the same form whatever the machine's culture is.
        var form = new FormUrlEncodedContent(args.Select(a => new KeyValuePair<string, string>(a.Name, Convert.ToString(a.Value, CultureInfo.InvariantCulture)!)));
        var response = await Http.PostAsync(method, form);
        // Any non-2xx status throws here, so a server fault fails the test at this point and not
        // in the JSON parsing.
        response.EnsureSuccessStatusCode();
        // The reply is one XML element whose text content is the JSON answer, and Value returns
        // that text.
        return XElement.Parse(await response.Content.ReadAsStringAsync()).Value;
    }

    /// <summary>
    /// Throws if the answer is not a JSON array. GetHomeList returns an object, so it goes through
    /// Call directly.
    /// </summary>
    static async Task<JsonArray> Rows(string method, params (string Name, object Value)[] args) =>
        JsonNode.Parse(await Call(method, args))!.AsArray();

    /// <summary>
    /// Keeps the rows' order, so Assert.Equal on these lists also checks the order.
    /// </summary>
    static List<int> Ids(JsonNode? rows) => rows!.AsArray().Select(r => (int)r!["id"]!).ToList();

    /// <summary>
    /// Gives "0912" plus seven digits, for example 09121234567. Each call gives a new owner, so
    /// MyStores only sees that test's stores.
    /// </summary>
    static string NewMobile() => "0912" + Random.Shared.Next(1000000, 9999999);

    /// <returns>the new store's id</returns>
    static async Task<int> CreateStore(string mobile, int mallId)
    {
        var images = await Rows("CreateStore", ("stId", 0), ("stName", "کفش ملی"), ("stCode", "K1"), ("stAddress", "طبقه دوم"),
            ("stManager", "علی"), ("stDescription", "کفش چرم"), ("stTel", "02188"), ("Mobile", mobile), ("MallId", mallId),
            ("img", "a.jpg"), ("img1", "b.jpg"), ("img2", "c.jpg"), ("img3", "d.jpg"));
        // The answer is a list of rows, and the new store's id is read from the first row's stId.
        return (int)images[0]!["stId"]!;
    }

    /// <returns>the new offer's id</returns>
    static async Task<int> AddOff(int stId, int mallId, string title) =>
        (int)(await Rows("AddOff", ("Id", 0), ("Title", title), ("EndDate", "2027-02-01"), ("BeforePrice", 850000), ("Percent", 30),
            ("Description", "تا پایان بهمن"), ("MallId", mallId), ("stId", stId), ("imgUrl", "o.jpg"), ("Mobile", "09120000000"),
            ("TransactionNum", "TX1"), ("Paytime", "1405/09/19")))[0]!["id"]!;

    [Fact]
    public async Task SendSms_puts_the_activation_code_for_the_number_into_the_outbox()
    {
        string mobile = NewMobile();
        await Call("SendSms", ("Mobile", mobile), ("Code", "4821"));
        // Computes the outbox path the same way the SMS sender does, so both sides use the same
        // file.
        string outbox = Environment.GetEnvironmentVariable("SMS_OUTBOX") ?? Path.Combine(Path.GetTempPath(), "sabad-sms-outbox.txt");
        // Outbox lines are time, sender, recipient and text, separated by tabs. Checking only the
        // end avoids depending on the time and the sender.
        Assert.Contains(File.ReadLines(outbox), line => line.EndsWith("\t" + mobile + "\tکد فعال سازی سبد:4821"));
    }

    [Fact]
    public async Task TownList_returns_the_seeded_towns()
    {
        var towns = await Rows("TownList");
        Assert.Equal(["تهران", "اصفهان", "شیراز"], towns.Select(t => (string)t!["twName"]!));
    }

    [Fact]
    public async Task A_procedure_that_fails_answers_an_empty_list()
    {
        // Town 999 makes the procedure fail. The service still answers with HTTP success and an
        // empty array, otherwise Call would throw.
        Assert.Empty(await Rows("RequestMall", ("twId", 999), ("name", "مجتمع ستاره"), ("address", "خیابان زند")));
    }

    [Fact]
    public async Task A_store_is_created_listed_given_images_updated_and_deleted()
    {
        string mobile = NewMobile();
        int stId = await CreateStore(mobile, 1);
        var mine = Assert.Single(await Rows("MyStores", ("Mobile", mobile)))!;
        Assert.Equal(stId, (int)mine["id"]!);
        Assert.Equal("کفش ملی", (string)mine["stName"]!);

        await Rows("SetStoreImage", ("id", stId), ("img", "e.jpg"));
        // The four images from CreateStore come first, in order, and the one set here comes last.
        Assert.Equal(["a.jpg", "b.jpg", "c.jpg", "d.jpg", "e.jpg"], (await Rows("ImagesInStore", ("stId", stId))).Select(i => (string)i!["img"]!));

        var updated = Assert.Single(await Rows("UpdateStore", ("stId", stId), ("stName", "کفش ملی نو"), ("stCode", "K1"), ("stAddress", "طبقه سوم"),
            ("stManager", "علی"), ("stDescription", "کفش چرم"), ("stTel", "02188"), ("Mobile", mobile), ("MallId", 2), ("img", "main.jpg")))!;
        // The update moves the store from mall 1 to mall 2 and returns the new main image as
        // Image.
        Assert.Equal(("کفش ملی نو", "main.jpg", 2), ((string)updated["stName"]!, (string)updated["Image"]!, (int)updated["MallId"]!));

        Assert.Equal(1, (int)(await Rows("DeleteStore", ("StId", stId)))[0]!["Deleted"]!);
        Assert.Empty(await Rows("MyStores", ("Mobile", mobile)));
        // Deleting the store also removes its images.
        Assert.Empty(await Rows("ImagesInStore", ("stId", stId)));
    }

    [Fact]
    public async Task An_offer_is_added_found_with_its_store_and_address_and_deleted()
    {
        int stId = await CreateStore(NewMobile(), 2);
        int offId = await AddOff(stId, 2, "مانتو پاییزه");
        var offer = Assert.Single(await Rows("GoodsInStore", ("stId", stId)))!;
        Assert.Equal((offId, "مانتو پاییزه", 850000, 30), ((int)offer["id"]!, (string)offer["Title"]!, (int)offer["BeforePrice"]!, (int)offer["Percent"]!));
        // Only the year is checked, because the text form of the date depends on how the service
        // serializes it.
        Assert.Contains("2027", (string)offer["EndDate"]!);

        Assert.Equal(stId, (int)Assert.Single(await Rows("StoreOfGood", ("offId", offId)))!["id"]!);
        var address = Assert.Single(await Rows("AddressOfGood", ("offId", offId)))!;
        Assert.Equal(("مرکز خرید کوروش", "تهران"), ((string)address["MallName"]!, (string)address["twName"]!));
        // Mall 2 is in town 1, and srvTypeId 1 must match this offer for the filter to return it.
        Assert.Equal([offId], Ids(await Rows("GoodByFilter", ("twId", 1), ("MallId", 2), ("stId", stId), ("srvTypeId", 1), ("Offset", 0))));

        Assert.Equal(1, (int)(await Rows("DeleteGood", ("OffId", offId)))[0]!["Deleted"]!);
        Assert.Empty(await Rows("GoodsInStore", ("stId", stId)));
    }

    [Fact]
    public async Task GetHomeList_and_Search_find_the_malls_stores_and_offers_of_the_town()
    {
        int stId = await CreateStore(NewMobile(), 3);
        // The GUID makes the title unique, so a search by title can match only this offer.
        string title = "کیف " + Guid.NewGuid().ToString("N");
        int offId = await AddOff(stId, 3, title);

        var home = JsonNode.Parse(await Call("GetHomeList", ("twId", 2)))!;
        Assert.Equal([3], Ids(home["MallList"]));
        Assert.Contains(stId, Ids(home["StoreList"]));
        Assert.Contains(offId, Ids(home["OffList"]));

        // Type 1 searches offers and type 0 stores; town 0 matches the offer in town 2, while town
        // 1 leaves it out.
        Assert.Equal([offId], Ids(await Rows("Search", ("Offset", 0), ("text", title), ("type", 1), ("twId", 0))));
        Assert.Contains(stId, Ids(await Rows("Search", ("Offset", 0), ("text", "کفش"), ("type", 0), ("twId", 2))));
        Assert.Empty(await Rows("Search", ("Offset", 0), ("text", title), ("type", 1), ("twId", 1)));
    }

    [Fact]
    public async Task MallForFilter_StoreInMall_and_AdvList_give_the_town_or_with_minus_1_every_town()
    {
        Assert.Equal([1, 2], Ids(await Rows("MallForFilter", ("twId", 1))));
        Assert.Equal([1, 2, 3], Ids(await Rows("MallForFilter", ("twId", -1))));
        Assert.Single(await Rows("AdvList", ("twId", 2)));
        Assert.Equal(3, (await Rows("AdvList", ("twId", -1))).Count);

        int stId = await CreateStore(NewMobile(), 3);
        // Expects the store just created to come first in the mall's list.
        Assert.Equal(stId, Ids(await Rows("StoreInMall", ("MallId", 3), ("Offset", 0)))[0]);
        Assert.DoesNotContain(stId, Ids(await Rows("StoreInMall", ("MallId", 1), ("Offset", 0))));
    }

    [Fact]
    public async Task GoodByFilter_takes_0_as_any_mall_store_and_type_and_minus_1_as_every_town()
    {
        int inTehran = await AddOff(await CreateStore(NewMobile(), 1), 1, "شال");
        int inIsfahanStore = await CreateStore(NewMobile(), 3);
        int inIsfahan = await AddOff(inIsfahanStore, 3, "شال");
        // Other tests and runs leave offers in the database, so only this test's two ids are kept,
        // in their order.
        List<int> Filter(JsonArray rows) => Ids(rows).Where(id => id == inTehran || id == inIsfahan).ToList();

        // With every town, the newer offer comes first.
        Assert.Equal([inIsfahan, inTehran], Filter(await Rows("GoodByFilter", ("twId", -1), ("MallId", 0), ("stId", 0), ("srvTypeId", 2), ("Offset", 0))));
        Assert.Equal([inTehran], Filter(await Rows("GoodByFilter", ("twId", 1), ("MallId", 0), ("stId", 0), ("srvTypeId", 0), ("Offset", 0))));
        Assert.Equal([inIsfahan], Filter(await Rows("GoodByFilter", ("twId", -1), ("MallId", 3), ("stId", 0), ("srvTypeId", 0), ("Offset", 0))));
        Assert.Equal([inIsfahan], Filter(await Rows("GoodByFilter", ("twId", -1), ("MallId", 0), ("stId", inIsfahanStore), ("srvTypeId", 0), ("Offset", 0))));
        // Checks all rows, not only this test's, so no offer anywhere may match type 3.
        Assert.Empty(await Rows("GoodByFilter", ("twId", -1), ("MallId", 0), ("stId", 0), ("srvTypeId", 3), ("Offset", 0)));
    }

    [Fact]
    public async Task Lists_are_paged_by_Offset_ten_rows_a_page()
    {
        int stId = await CreateStore(NewMobile(), 1);
        for (int i = 0; i < 12; i++) await AddOff(stId, 1, "پیشنهاد " + i);
        // 12 offers: offset 0 returns the first 10 and offset 10 the remaining 2.
        Assert.Equal(10, (await Rows("GoodByFilter", ("twId", -1), ("MallId", 0), ("stId", stId), ("srvTypeId", 0), ("Offset", 0))).Count);
        Assert.Equal(2, (await Rows("GoodByFilter", ("twId", -1), ("MallId", 0), ("stId", stId), ("srvTypeId", 0), ("Offset", 10))).Count);
    }

    [Fact]
    public async Task SetFollow_twice_keeps_one_follow_and_GetFollowedGood_lists_the_stores_offers()
    {
        int stId = await CreateStore(NewMobile(), 1);
        int offId = await AddOff(stId, 1, "دستکش");
        // A random user id keeps follows from earlier runs out of the list.
        int userId = Random.Shared.Next(1, int.MaxValue);
        await Rows("SetFollow", ("stId", stId), ("userId", userId));
        // The second call must still leave exactly one follow row.
        Assert.Single(await Rows("SetFollow", ("stId", stId), ("userId", userId)));
        Assert.Equal([offId], Ids(await Rows("GetFollowedGood", ("userId", userId), ("Offset", 0))));
    }

    [Fact]
    public async Task SetAbuse_and_RequestMall_record_the_report_and_the_request()
    {
        string description = new('ب', 5000); // past 4000 characters: NVARCHAR(MAX), in PLP chunks both ways
        var report = Assert.Single(await Rows("SetAbuse", ("id", 7), ("type", 2), ("description", description)))!;
        // The 5000 characters must come back unchanged after going through the service and back.
        Assert.Equal((7, 2, description), ((int)report["TargetId"]!, (int)report["type"]!, (string)report["description"]!));

        var request = Assert.Single(await Rows("RequestMall", ("twId", 3), ("name", "مجتمع ستاره"), ("address", "شیراز، خیابان زند")))!;
        Assert.Equal((3, "مجتمع ستاره"), ((int)request["twId"]!, (string)request["name"]!));
    }
}
