// Stands in for the backend Web API and its sign-in service: every call the app's services make,
// worked out from src/Services, answered from one in-memory copy of data.json per start. Searches
// filter and sort, saves change what later reads return, and every call but /Login needs the
// bearer token that /Login handed out (401 otherwise).
using System.Globalization;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

public class Backend
{
    const int All = 999999;      // the "All" rows of the sales structure
    const int Deleted = 3;       // EntityAction.Deleted in the win/loss request
    const string Drarebex = "247";

    static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = null, IncludeFields = true, PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>Starts a server with fresh data on 127.0.0.1:port (0 = a free port); app.Urls holds its URL.</summary>
    public static async Task<WebApplication> StartAsync(int port = 0)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        using (var data = typeof(Backend).Assembly.GetManifestResourceStream("data.json"))
            new Backend { db = JsonSerializer.Deserialize<Db>(data, Json) }.Map(app);
        await app.StartAsync();
        return app;
    }

    Db db;
    WebApplication web;
    readonly Dictionary<string, (User User, DateTime Expires)> tokens = new();

    class Req
    {
        public IQueryCollection Query;
        public IFormCollection Form;
        public JsonNode Body;
        public User User;
        public string S(string key) => Query.TryGetValue(key, out var v) || (Form != null && Form.TryGetValue(key, out v)) ? v.ToString() : null;
        public int I(string key) => int.TryParse(S(key), out var i) ? i : 0;
        public bool Has(string key) => S(key) != null;
    }

    void Map(WebApplication app)
    {
        web = app;
        app.MapPost("/Login", (Delegate)Login);
        Post("/API/Login/SaveDevice", q => { q.User.Devices.Add(q.S("MobileDeviceId")); return Results.Ok(); });

        Post("/API/LookUpData/GetLocalAppStringResources", q => db.Strings.Select(s => new { ResourceKey = s.Key, ResourceValue = s.Value }));
        Post("/API/LookUpData/GetSalesStructureData", SalesStructure);
        Post("/API/LookUpData/GetStates", q => db.States);
        Post("/API/LookUpData/GetCustomerTypes", q => db.CustomerTypes);
        Post("/API/LookUpData/GetShopTypes", q => db.ShopTypes.GetValueOrDefault(q.S("SegmentId") ?? "") ?? new());
        Post("/API/LookUpData/GetCustomerStatus", q => db.Statuses.Select(s => new { DisplayText = s.Text, s.Value }));
        Post("/API/LookUpData/GetCustomerCategories", q => db.Categories.Select(c => new
        {
            c.CategoryId, c.SubCategoryId, c.Name, IsSelected = Customer(q.I("CustomerID"))?.Categories.Contains(c.SubCategoryId) == true
        }));

        Post("/API/Customers/GetCustomerForVPMobile", Search);
        Post("/API/Customers/GetCustomerDetailsByGeoForVPMobile", Search);
        Post("/API/Customers/GetCustomerDetailsForVPMobile", q => Customers(q, "SelectedCustomerID").Select(Details));
        Post("/API/Customers/GetCustomerExtendedDataForVPMobile", q => new
        {
            CustExtendedDataComponent = db.Components.Select(c => new { c.ComponentId, c.ComponentName }),
            CustomerExtendedDataValue = Customers(q, "SelectedCustomerID").SelectMany(c => c.Extended.Select(e => new
            {
                CustomerId = c.Id, db.Components.First(x => x.ComponentName == e.Key).ComponentId, VisibleForCustomer = true, e.Value, ModifiedFlag = false
            }))
        });
        Post("/API/Customers/SaveCustomerExtendedDataVPMobile", SaveExtendedData);
        Post("/API/Customers/SaveCustomerAddress", SaveAddress);
        Post("/API/Customers/GetCustomerContactsForVPMobile", q =>
        {
            var ids = Customers(q, "SelectedCustomerId").Select(c => c.Id).ToHashSet();
            return db.Contacts.Where(c => ids.Contains(c.CustomerId) && c.Active && Since(q, c.Modified));
        });
        Post("/API/Customers/SaveCustomerContactsForVPMobile", SaveContact);

        Post("/API/SalesEvent/GetSalesEventsForVPMobile", q => db.Events
            .Where(e => e.CustomerId == q.I("SelectedCustomer") && (q.I("SelectedSegment") is not (1 or 2) || e.Segment == q.I("SelectedSegment")))
            .OrderByDescending(e => e.StartDate).ThenByDescending(e => e.StartTime).Select(e => new
            {
                ActivityId = e.ActivityId.ToString(), ActivityTypeName = $"{e.TypeName}/{e.SubTypeName}", e.Comments,
                JobberPresent = e.JobberPresent ? "Yes" : "No", e.CompletedDate, e.CreatedBy, EventStatus = e.Status,
                EventStatusDescription = EventStatusText(e.Status), OutlookSentFlag = e.AddToOutlook, e.TravelTime, e.TimeOnsite, e.ShiftPattern
            }));
        Post("/API/SalesEvent/GetSalesEventTypes", EventTypes);
        Post("/API/SalesEvent/GetSalesEvent", q => db.Events.Where(e => e.ActivityId == q.I("SelectedActivity")).Select(EventDetails).FirstOrDefault() ?? Results.NotFound());
        Post("/API/SalesEvent/GetSalesEventStatuses", q => db.EventStatuses);
        Post("/API/SalesEvent/GetSalesEventAssignees", Assignees);
        Post("/API/SalesEvent/GetSalesEventSubTypeSurvey", q => db.SurveyQuestions);
        Post("/API/SalesEvent/SaveSalesEvent", SaveSalesEvent);

        Post("/API/CustomerWizard/GetCustomerWizardData", WizardData);
        Post("/API/CustomerWizard/GetDistributors", q =>
        {
            var territories = q.Has("SelectedCustomerID") ? Customer(q.I("SelectedCustomerID"))?.Territories ?? new() : new List<int> { q.I("SelectedTerritoryID") };
            return db.Distributors.Where(d => territories.Contains(d.TerritoryID));
        });
        Post("/API/CustomerWizard/GetDuplicateCustomers", q => new
        {
            DuplicateCount = Duplicates(q.Body["CustomerName"]?.ToString(), q.Body["CustomerAddresses"]?[0]?["Line1"]?.ToString(), q.Body["CustomerAddresses"]?[0]?["PostalCode"]?.ToString()).Count()
        });
        Post("/API/CustomerWizard/SaveCustomerWizardData", q => q.Body["CustomerWizardType"]?.ToString() == "WinLoss" ? SaveWinLoss(q) : SaveNewCustomer(q));
        Post("/API/CustomerWizard/GetCustomerWinLossWizardData", WinLossData);
        Post("/API/CustomerWizard/IsValidValueAddedTaxFormat", q => new
        {
            Success = Regex.IsMatch((q.S("VatID") ?? "").Replace(" ", "").ToUpperInvariant(), "^[A-Z]{2}[0-9A-Z]{2,13}$")
        });
    }

    /// <summary>Every app call is a POST with the bearer token; form or JSON bodies are read before the data lock.</summary>
    void Post(string path, Func<Req, object> handler) => web.MapPost(path, async (HttpContext http) =>
    {
        var auth = http.Request.Headers.Authorization.ToString();
        User user = null;
        lock (db)
            if (auth.StartsWith("Bearer ") && tokens.TryGetValue(auth[7..], out var session) && session.Expires > DateTime.UtcNow)
                user = session.User;
        if (user == null)
            return Results.Unauthorized();
        var req = new Req { Query = http.Request.Query, User = user };
        if (http.Request.HasFormContentType)
            req.Form = await http.Request.ReadFormAsync();
        else if ((await new StreamReader(http.Request.Body).ReadToEndAsync()) is var text && text.Trim().Length > 0)
            req.Body = JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true });
        lock (db)
        {
            var result = handler(req);
            return result as IResult ?? Results.Content(JsonSerializer.Serialize(result, Json), "application/json");
        }
    });

    async Task<IResult> Login(HttpContext http)
    {
        var form = await http.Request.ReadFormAsync();
        if (!Version.TryParse(http.Request.Headers["ver"].ToString(), out var ver) || ver < Version.Parse(db.MinAppVersion))
            return Results.BadRequest(new { error = "invalid_client", error_description = "Invalid App Version" });
        var user = db.Users.FirstOrDefault(u => u.Id.Equals(form["username"].ToString().Trim(), StringComparison.OrdinalIgnoreCase) && u.Pin == form["password"]);
        if (user == null || form["grant_type"] != "password")
            return Results.BadRequest(new { error = "invalid_grant", error_description = "The user ID or PIN is incorrect." });
        var token = Guid.NewGuid().ToString("N");
        lock (db)
            tokens[token] = (user, DateTime.UtcNow.AddSeconds(db.TokenSeconds));
        http.Response.Headers.SetCookie = $"session={token}; path=/; HttpOnly";
        return Results.Json(new Dictionary<string, string>
        {
            ["access_token"] = token, ["token_type"] = "bearer", ["refresh_token"] = Guid.NewGuid().ToString("N"),
            ["expires_in"] = db.TokenSeconds.ToString(), ["DefaultTerritory"] = user.DefaultTerritory.ToString(), ["CountryName"] = user.CountryName
        });
    }

    // ---- Sales structure ----

    object SalesStructure(Req q)
    {
        var segments = db.Segments.Where(s => q.User.Segments.Contains(s.ID)).ToList();
        var zones = db.Zones.Where(z => z.ID == All || segments.Any(s => s.ID == z.Parent)).ToList();
        var regions = db.Regions.Where(r => r.ID == All || zones.Any(z => z.ID != All && z.ID == r.Parent)).ToList();
        var territories = db.Territories.Where(t => t.ID == All || regions.Any(r => r.ID != All && r.ID == t.Parent));
        static object Rows(IEnumerable<Node> nodes) => nodes.Select(n => n.Parent == null
            ? new Dictionary<string, string> { ["ID"] = n.ID.ToString(), ["Name"] = n.Name }
            : new Dictionary<string, string> { ["ID"] = n.ID.ToString(), ["Name"] = n.Name, ["ParentSalesStructureId"] = n.Parent.ToString() });
        return new { SegmentList = Rows(segments), ZoneList = Rows(zones), RegionList = Rows(regions), TerritoryList = Rows(territories) };
    }

    int SegmentOf(int territory)
    {
        var region = db.Regions.FirstOrDefault(r => r.ID == db.Territories.FirstOrDefault(t => t.ID == territory)?.Parent);
        return db.Zones.FirstOrDefault(z => z.ID == region?.Parent)?.Parent ?? 0;
    }

    /// <summary>Territories under the most specific chosen level; 0 and the "All" rows don't narrow.</summary>
    HashSet<int> Scope(int segment, int zone, int region, int territory)
    {
        static bool Set(int id) => id > 0 && id != All;
        var regions = db.Regions.Where(r => Set(region) ? r.ID == region : Set(zone) ? r.Parent == zone
            : !Set(segment) || db.Zones.Any(z => z.ID == r.Parent && z.Parent == segment)).Select(r => r.ID).ToHashSet();
        return db.Territories.Where(t => Set(territory) ? t.ID == territory : t.Parent is int p && regions.Contains(p)).Select(t => t.ID).ToHashSet();
    }

    // ---- Customers ----

    Cust Customer(int id) => db.Customers.FirstOrDefault(c => c.Id == id);

    /// <summary>One customer by id, or for sync every approved customer of a segment and territory changed since ModifiedDate.</summary>
    IEnumerable<Cust> Customers(Req q, string idKey)
    {
        if (q.Has(idKey))
            return db.Customers.Where(c => c.Id == q.I(idKey));
        var scope = Scope(q.I("SelectedSegmentID"), 0, 0, q.I("SelectedTerritoryID"));
        return db.Customers.Where(c => !c.Pending && c.Territories.Any(scope.Contains) && Since(q, c.Modified)).ToList();
    }

    static bool Since(Req q, DateTime modified)
    {
        var digits = new string((q.S("ModifiedDate") ?? "").Where(char.IsDigit).ToArray());
        return digits.Length < 8 || modified.Date >= DateTime.ParseExact(digits[..8], "yyyyMMdd", CultureInfo.InvariantCulture);
    }

    /// <summary>Name/CTS id search, target listing, closest shops and map: filtered by the sales structure, sorted by distance.</summary>
    object Search(Req q)
    {
        const string c = "CurrentCustomerSearchCriteria.";
        var scope = Scope(q.I(c + "selectedSegment"), q.I(c + "selectedZone"), q.I(c + "selectedRegion"), q.I(c + "selectedTerritory"));
        var name = q.S(c + "selectedCustomerName")?.Trim();
        var hasPosition = double.TryParse(q.S(c + "userLatitude"), CultureInfo.InvariantCulture, out var lat)
            & double.TryParse(q.S(c + "userLongitude"), CultureInfo.InvariantCulture, out var lng);
        var perMile = q.User.CountryName.Equals("USA", StringComparison.OrdinalIgnoreCase) ? 1.609344 : 1;
        return db.Customers.Where(x => !x.Pending && x.Territories.Any(scope.Contains))
            .Where(x => name == null || x.Name.Contains(name, StringComparison.OrdinalIgnoreCase) || x.Id.ToString() == name)
            .Where(x => q.S("TargetsOnly") != "True" || !string.IsNullOrWhiteSpace(x.Target))
            .Select(x => (Cust: x, Distance: hasPosition ? Km(lat, lng, x.Latitude, x.Longitude) / perMile : (double?)null))
            .Where(x => name != null || x.Distance == null || x.Distance <= db.SearchRadius)
            .OrderBy(x => x.Distance ?? 0).ThenBy(x => x.Cust.Name)
            .Select(x => new
            {
                ID = x.Cust.Id, CustomerName = x.Cust.Name, x.Cust.Name, Title = x.Cust.Name, x.Cust.Address, x.Cust.AddressId, x.Cust.City,
                x.Cust.State, x.Cust.StateId, x.Cust.Zip, CustomerCountry = x.Cust.Country, CustomerCountryID = x.Cust.CountryId,
                Target = x.Cust.Target ?? "", Distance = x.Distance is double d ? (float?)Math.Round(d, 2) : null,
                x.Cust.Latitude, x.Cust.Longitude, x.Cust.AppType, x.Cust.StatusId, CustomerTypeId = x.Cust.TypeId,
                CustomerCategoryForGeoMap = (StatusOf(x.Cust).Value == "Active" ? "Active" : "Competitive") + (x.Cust.AppType == "Commercial" ? "Commercial" : "Collision"),
                x.Cust.ApprovedCollisionTarget, x.Cust.ApprovedCommercialTarget, x.Cust.UnapprovedCollisionTarget, x.Cust.UnapprovedCommercialTarget
            });
    }

    static double Km(double lat1, double lng1, double lat2, double lng2)
    {
        static double Rad(double d) => d * Math.PI / 180;
        var a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lng2 - lng1) / 2), 2);
        return 6371 * 2 * Math.Asin(Math.Sqrt(a));
    }

    Status StatusOf(Cust c) => db.Statuses.FirstOrDefault(s => s.Id == c.StatusId) ?? new Status();

    object Details(Cust c)
    {
        var contact = db.Contacts.FirstOrDefault(x => x.CustomerId == c.Id && x.Active && x.PrimaryContact);
        var status = StatusOf(c);
        return new
        {
            c.Id, CustomerFirstName = c.Name, AddressTypeId = 1, c.AddressId, CustomerAddressId = c.AddressId, c.Address, c.City, c.State, c.Zip, ZipExt = "",
            Phone = contact?.BusinessPhone, Country = c.CountryId, CustomerCountry = c.Country,
            CustomerTypeName = db.CustomerTypes.FirstOrDefault(t => t.ID == c.TypeId)?.Name, CustomerTypeId = c.TypeId,
            ContactId = contact?.ContactId ?? 0, ContactName = contact == null ? null : $"{contact.FirstName} {contact.LastName}",
            ContactPhone = contact?.BusinessPhone, ContactEmail = contact?.Email, ContactPhoneId = contact?.BusinessPhoneId, ContactEmailId = contact?.EmailId,
            Status = status.Text, StatusValue = status.Value, c.StatusId,
            c.ApprovedCollisionTarget, c.ApprovedCommercialTarget, c.UnapprovedCollisionTarget, c.UnapprovedCommercialTarget,
            Distributors = string.Join(", ", c.Relationships.Select(r => db.Distributors.FirstOrDefault(d => d.ID == r.DistributorId)?.Name)),
            PaintLines = string.Join(", ", c.Paint.SelectMany(b => b.Lines).Select(l => db.Lines.FirstOrDefault(x => x.ID == l)?.Name)),
            c.AppType, TerritoryChanged = 0, Target = c.Target ?? "", c.Latitude, c.Longitude,
            WinLossAction = c.AppType switch { "Collision" => 1, "Commercial" => 2, "CollisionCommercial" => 3, _ => 0 },
            Segments = Switches(db.Applications, c.Applications), Actions = Switches(db.Actions, c.Actions),
            SalesEvents = db.Events.Where(e => e.CustomerId == c.Id).Select(e => new
            {
                e.ActivityId, ActivityTypeName = $"{e.TypeName}/{e.SubTypeName}", e.Comments, JobberPresent = e.JobberPresent.ToString(),
                e.CompletedDate, e.CreatedBy, EventStatus = e.Status, EventStatusDescription = EventStatusText(e.Status), OutlookSentFlag = e.AddToOutlook.ToString()
            })
        };
    }

    static object Switches(List<Option> options, List<long> selected) =>
        options.Select(o => new { ID = o.ID.ToString(), o.Name, Selected = selected.Contains(o.ID) });

    object SaveExtendedData(Req q)
    {
        var c = Customer(q.I("CustomerId"));
        if (c == null)
            return Results.NotFound();
        foreach (var key in q.Form.Keys.Where(k => k != "CustomerId"))
        {
            var value = q.Form[key].ToString();
            switch (key)
            {
                case "CustomerStatus": c.StatusId = db.Statuses.FirstOrDefault(s => s.Value.Equals(value, StringComparison.OrdinalIgnoreCase))?.Id ?? c.StatusId; break;
                case "CustomerName": c.Name = value; break;
                case "CustomerTypeID": c.TypeId = value; break;
                case "SelectedCategories": c.Categories = value.Split(',').Select(int.Parse).Where(i => i > 0).ToList(); break;
                default:
                    if (db.Components.Any(x => x.ComponentName.Equals(key, StringComparison.OrdinalIgnoreCase)))
                        c.Extended[db.Components.First(x => x.ComponentName.Equals(key, StringComparison.OrdinalIgnoreCase)).ComponentName] = value;
                    break;
            }
        }
        c.Modified = DateTime.Today;
        return Results.Ok();
    }

    object SaveAddress(Req q)
    {
        var c = Customer(q.I("CustomerId"));
        if (c == null)
            return Results.NotFound();
        (c.Address, c.City, c.State, c.StateId, c.Zip) = (q.S("Line1"), q.S("City"), q.S("State"), q.S("StateId"), q.S("PostalCode"));
        c.Modified = DateTime.Today;
        return Results.Ok();
    }

    object SaveContact(Req q)
    {
        var customer = Customer(q.I("customerId"));
        if (customer == null)
            return Results.NotFound();
        var contact = db.Contacts.FirstOrDefault(x => x.ContactId == q.I("contactId") && x.CustomerId == customer.Id);
        if (contact == null)
        {
            var next = db.Contacts.Select(x => Math.Max(x.ContactId, Math.Max(x.BusinessPhoneId ?? 0, x.EmailId ?? 0))).DefaultIfEmpty(0).Max() + 1;
            contact = new Contact { CustomerId = customer.Id, ContactId = next, BusinessPhoneId = next + 1, EmailId = next + 2, Active = true,
                PrimaryContact = !db.Contacts.Any(x => x.CustomerId == customer.Id && x.Active) };
            db.Contacts.Add(contact);
        }
        (contact.FirstName, contact.LastName, contact.BusinessPhone, contact.Email) = (q.S("firstName"), q.S("lastName"), q.S("businessPhone"), q.S("email"));
        contact.Modified = customer.Modified = DateTime.Today;
        return Results.Ok();
    }

    // ---- Sales events ----

    string EventStatusText(string id) => db.EventStatuses.FirstOrDefault(s => s.StatusID == id)?.Status;

    object EventTypes(Req q)
    {
        var customer = q.Has("SelectedCustomer") ? Customer(q.I("SelectedCustomer")) : null;
        var segment = q.I("SelectedSegment");
        return db.EventTypes
            .Where(t => (segment is not (1 or 2) || t.SegmentId == segment)
                && (customer == null || (t.CustomerStatus == customer.StatusId && (t.Admin == 0 || customer.TypeId == "52"))))
            .Select(t => new
            {
                t.ActivityTypeId, t.TypeName, t.SegmentId, t.CustomerStatus, t.Admin,
                SubTypes = t.SubTypes.Select(s => new { t.ActivityTypeId, s.ActivitySubTypeId, s.SubTypeName })
            });
    }

    /// <summary>The user's own row (Email "-1|-1") and the team members covering the customers.</summary>
    object Assignees(Req q)
    {
        var self = new { FullName = q.User.Name, Email = "-1|-1", UserID = int.Parse(q.User.Id) };
        if (q.Has("SelectedCustomerID"))
        {
            var customer = Customer(q.I("SelectedCustomerID"));
            return db.Assignees.Where(a => customer?.Territories.Any(a.Territories.Contains) == true)
                .Select(a => new { a.FullName, a.Email, a.UserID, CustomerID = (int?)customer.Id })
                .Prepend(new { self.FullName, self.Email, self.UserID, CustomerID = (int?)null });
        }
        var customers = Customers(q, "SelectedCustomerID").ToList();
        return db.Assignees.Select(a => new { CustomerId = customers.Where(c => c.Territories.Any(a.Territories.Contains)).Select(c => c.Id), a.FullName, a.Email, a.UserID })
            .Where(a => a.CustomerId.Any())
            .Prepend(new { CustomerId = Enumerable.Empty<int>(), self.FullName, self.Email, self.UserID });
    }

    object EventDetails(Event e) => new
    {
        EventStartDate = e.StartDate, EventStartTime = e.StartTime, EventEndDate = e.EndDate, EventEndTime = e.EndTime,
        ActivityID = e.ActivityId.ToString(), ActivityTypeID = e.TypeId, ActivitySubTypeID = e.SubTypeId, CustomerID = e.CustomerId,
        CustomerCountyID = Customer(e.CustomerId)?.CountryId ?? 0, e.Comments, ExchangeAppointmentID = e.ActivityId.ToString(),
        ExchangeAppointmentAssigneeList = e.Assignees.Select(id => new { Assignee = AssigneeById(id, e.CustomerId) }).Where(a => a.Assignee != null),
        ExchangeAppointmentFullDayFlag = e.FullDay.ToString(), ExchangeAppointmentAddToOutlookFlag = e.AddToOutlook.ToString(),
        e.TravelTime, e.TimeOnsite, e.ShiftPattern
    };

    object AssigneeById(int id, int customerId) =>
        db.Assignees.Where(a => a.UserID == id).Select(a => new { a.FullName, CustomerID = customerId, a.Email, a.UserID }).FirstOrDefault()
        ?? db.Users.Where(u => u.Id == id.ToString()).Select(u => new { FullName = u.Name, CustomerID = customerId, u.Email, UserID = id }).FirstOrDefault();

    /// <summary>Creates an event, or with ActivityID updates one; the event's type comes from its id, its subtype or its description.</summary>
    object SaveSalesEvent(Req q)
    {
        var b = q.Body;
        string S(string key) => b[key]?.ToString();
        var e = int.TryParse(S("ActivityID"), out var id) ? db.Events.FirstOrDefault(x => x.ActivityId == id) : null;
        if (e == null && id > 0 || Customer(int.TryParse(S("CustomerId"), out var cid) ? cid : 0) == null)
            return Results.NotFound();
        if (e == null)
        {
            var subTypeId = int.TryParse(S("ActivitySubTypeId"), out var s) ? s : 0;
            var type = db.EventTypes.FirstOrDefault(t => t.ActivityTypeId.ToString() == S("ActivityTypeId"))
                ?? db.EventTypes.FirstOrDefault(t => t.SubTypes.Any(x => x.ActivitySubTypeId == subTypeId))
                ?? db.EventTypes.FirstOrDefault(t => t.TypeName == S("ActivityTypeDescription"));
            e = new Event
            {
                ActivityId = db.Events.Select(x => x.ActivityId).DefaultIfEmpty(0).Max() + 1, CustomerId = cid, TypeId = type?.ActivityTypeId ?? 0,
                SubTypeId = subTypeId, Segment = q.I("SelectedSegment") is 1 or 2 ? q.I("SelectedSegment") : type?.SegmentId ?? 1,
                CreatedBy = q.User.Name, CompletedDate = S("CompletedDate")
            };
            db.Events.Add(e);
        }
        e.TypeName = S("ActivityTypeDescription") is { Length: > 0 } typeName ? typeName : e.TypeName;
        e.SubTypeName = S("ActivitySubTypeDescription") is { Length: > 0 } subTypeName ? subTypeName : e.SubTypeName;
        e.Comments = S("Comments");
        e.JobberPresent = S("JobberPresent") == "1";
        (e.StartDate, e.StartTime, e.EndDate, e.EndTime) = (S("EventStartDate"), S("EventStartTime"), S("EventEndDate"), S("EventEndTime"));
        e.Status = S("EventStatus") ?? e.Status;
        e.AddToOutlook = S("ExchangeAppointmentAddToOutlookFlag") == "True";
        e.FullDay = S("ExchangeAppointmentFullDayFlag") == "True";
        e.Assignees = b["ExchangeAppointmentAssigneeList"]?.AsArray().Select(a => (int)a["Assignee"]["UserID"]).Distinct().ToList() ?? new();
        (e.TravelTime, e.TimeOnsite) = (S("TravelTime") ?? e.TravelTime, S("TimeOnsite") ?? e.TimeOnsite);
        e.ShiftPattern = int.TryParse(S("ShiftPattern"), out var shift) ? shift : e.ShiftPattern;
        Customer(cid).Modified = DateTime.Today;
        return Results.Ok();
    }

    // ---- Wizards ----

    object Catalogue(Func<string, bool> manufacturer) => new
    {
        Manufacturers = db.Manufacturers.Where(m => manufacturer(m.ID.ToString())),
        Brands = db.Brands.Where(x => manufacturer(x.ManufactureID.ToString())),
        Lines = db.Lines.Where(l => db.Brands.Any(x => x.ID == l.BrandID && manufacturer(x.ManufactureID.ToString())))
    };

    object ExtendedComponents(Cust c) => new
    {
        CustExtendedDataComponent = db.Components.Select(x => new { ComponentID = x.ComponentId, x.ComponentName }),
        CustomerExtendedDataValue = db.Components.Where(x => x.Rule != null).Select(x => new
        {
            DataDependencyRule = x.Rule, CustomerID = c?.Id ?? -1, ComponentID = x.ComponentId, VisibleForCustomer = 1,
            Value = c?.Extended.GetValueOrDefault(x.ComponentName)
        })
    };

    object WizardData(Req q)
    {
        var status = db.Statuses.First(s => s.Id == db.NewCustomerStatusId);
        return new
        {
            CountryID = q.User.CountryId, q.User.CountryName, LanguageID = 1, CustomerStatus = status.Text, CustomerStatusID = status.Id,
            CustomerTypes = db.CustomerTypes.Select(t => new { ID = long.Parse(t.ID), t.Name }),
            SalesStructure = new
            {
                SegmentList = db.Segments.Where(s => q.User.Segments.Contains(s.ID)).Select(s => new
                {
                    Required = s.ID == 1, DefaultID = SegmentOf(q.User.DefaultTerritory) == s.ID ? q.User.DefaultTerritory.ToString() : null, s.ID, s.Name
                }),
                TerritoryList = db.Territories.Where(t => t.ID != All && q.User.Segments.Contains(SegmentOf(t.ID))).Select(t => new
                {
                    ParentSalesStructureId = SegmentOf(t.ID), PrimaryManager = db.Assignees.FirstOrDefault(a => a.Territories.Contains(t.ID))?.UserID ?? 0, t.ID, t.Name
                })
            },
            States = db.States.Select(s => new { ID = long.Parse(s.ID), s.Name }),
            Segments = db.Applications.Select(a => new { a.ID, a.Name, Selected = false, Enabled = true }),
            Actions = db.Actions.Select(a => new { a.ID, a.Name, Selected = false, Enabled = true }),
            ExtendedDataComponents = ExtendedComponents(null),
            PaintLines = Catalogue(_ => true),
            DistributorRequired = q.User.Segments.Contains(1) // distributors load when a collision territory is picked
        };
    }

    /// <summary>Customers with the same name, or at the same address line and postal code.</summary>
    IEnumerable<Cust> Duplicates(string name, string line1, string zip) => db.Customers.Where(c => c.Name.Equals(name?.Trim(), StringComparison.OrdinalIgnoreCase)
        || (c.Address.Equals(line1?.Trim(), StringComparison.OrdinalIgnoreCase) && c.Zip == zip?.Trim()));

    static List<long> Assigned(JsonNode list) =>
        list?.AsArray().Where(a => a["Assigned"]?.ToString() == "1").Select(a => long.Parse(a["CustomerDataId"].ToString())).ToList() ?? new();

    static void SetExtended(Cust c, JsonNode body)
    {
        var x = body["ExtendedData"];
        foreach (var (from, to) in new[] { ("ValueAddedTaxId", "ValueAddedTaxID"), ("MonthlyCarsPerShop", "MonthlyCarsPerShop"), ("ShopValue", "ShopValue"),
            ("DistributorSales", "DistributorEstimatedYearlySales"), ("EstimatedYearlyJobberPurchases", "EstimatedYearlyPurchasesAtDistributor"), ("ShopValueToDrarebex", "ShopValueToDRAREBEX") })
            if (x?[from] != null)
                c.Extended[to] = x[from].ToString();
        if (body["NumberOfTechnicians"] != null)
            c.Extended["NumberOfTechnicians"] = body["NumberOfTechnicians"].ToString();
    }

    /// <summary>A new customer is approved (and findable) at once unless it looks like a duplicate.</summary>
    object SaveNewCustomer(Req q)
    {
        var b = q.Body;
        var address = b["CustomerAddresses"][0];
        var territories = b["Territories"]?.AsArray().Select(t => (int)t["SalesKey"]).ToList() ?? new();
        var segments = territories.Select(SegmentOf).ToHashSet();
        var c = new Cust
        {
            Id = db.Customers.Max(x => x.Id) + 1, Name = b["CustomerName"].ToString(), TypeId = b["CustomerTypeId"].ToString(),
            StatusId = b["CustomerStatusId"]?.ToString() ?? db.NewCustomerStatusId, CountryId = q.User.CountryId, Country = q.User.CountryName,
            AddressId = db.Customers.Max(x => x.AddressId) + 1, Address = address["Line1"].ToString(), City = address["City"].ToString(),
            State = address["State"].ToString(), StateId = address["StateId"].ToString(), Zip = address["PostalCode"].ToString(),
            Territories = territories, AppType = segments.Contains(2) ? segments.Contains(1) ? "CollisionCommercial" : "Commercial" : "Collision",
            Applications = Assigned(b["CustomerApplications"]), Actions = Assigned(b["CustomerActions"]),
            Paint = b["CustomerPaintBrands"]?.AsArray().Select(p => new Share
            {
                BrandId = (int)p["PaintBrandId"], Percentage = (int)p["PaintBrandPercentage"],
                Lines = b["CustomerPaintLines"].AsArray().Where(l => (int)l["PaintBrand"]["PaintBrandId"] == (int)p["PaintBrandId"]).Select(l => (int)l["PaintLineId"]).ToList()
            }).ToList() ?? new(),
            Relationships = b["Relationships"]?.AsArray().Select((r, i) => new Relationship { Id = i + 1, DistributorId = (int)r["RelationshipCustomer"]["CustomerId"] }).ToList() ?? new(),
            Modified = DateTime.Today
        };
        c.Pending = Duplicates(c.Name, c.Address, c.Zip).Any();
        SetExtended(c, b);
        db.Customers.Add(c);
        foreach (var contact in b["CustomerContacts"]?.AsArray() ?? new JsonArray())
        {
            string Method(int type) => contact["CommunicationMethods"]?.AsArray()
                .FirstOrDefault(m => (int)m["CommunicationMethodType"]["CommunicationMethodTypeId"] == type)?["MethodDescriptionUnformatted"]?.ToString();
            SaveContact(new Req
            {
                User = q.User, Query = QueryCollection.Empty, Form = new FormCollection(new()
                {
                    ["customerId"] = c.Id.ToString(), ["firstName"] = contact["FirstName"]?.ToString(), ["lastName"] = contact["LastName"]?.ToString(),
                    ["businessPhone"] = Method(1), ["email"] = Method(7)
                })
            });
        }
        return new { WizardStatus = c.Pending ? "PendingApproval" : "AutoApproved", CustomerId = c.Id };
    }

    /// <summary>A loss for an active customer, a win for any other; the future status follows. A loss goes to any
    /// competitor; a win is won from the competitors whose paint the customer has (any competitor if none).</summary>
    object WinLossData(Req q)
    {
        var c = Customer(q.I("SelectedCustomerID"));
        if (c == null)
            return Results.NotFound();
        var win = StatusOf(c).Value != "Active";
        var active = db.Statuses.First(s => s.Value == "Active");
        var competitive = db.Statuses.First(s => s.Value == "Competitive");
        object StatusRow(Status s) => new { ID = long.Parse(s.Id), Name = s.Text, EnglishName = s.Value };
        var brands = c.Paint.Select(p => db.Brands.First(x => x.ID == p.BrandId)).ToList();
        return new
        {
            WinLossType = win ? 1 : 2, WinLossDate = c.WinLosses.Count == 0 ? null : c.WinLosses.Max(w => (DateTime?)w.Date),
            FutureCustomerStatusID = long.Parse((win ? active : competitive).Id), CollisionSegmentTypeID = 1, CommercialSegmentTypeID = 2,
            WonFromLossToPaintLines = Catalogue(m => m != Drarebex && (!win || !brands.Any(x => x.ManufactureID.ToString() != Drarebex) || brands.Any(x => x.ManufactureID.ToString() == m))),
            Segments = db.Applications.Select(a => new { a.ID, a.Name, Selected = c.Applications.Contains(a.ID), Enabled = true }),
            Actions = db.Actions.Select(a => new { a.ID, a.Name, Selected = c.Actions.Contains(a.ID), Enabled = true }),
            ExtendedDataComponents = ExtendedComponents(c),
            CustomerPaintLines = new
            {
                Manufacturers = db.Manufacturers.Where(m => brands.Any(x => x.ManufactureID == m.ID)),
                Brands = c.Paint.Select(p => new { brands.First(x => x.ID == p.BrandId).ManufactureID, ID = p.BrandId, brands.First(x => x.ID == p.BrandId).Name, p.Percentage }),
                Lines = c.Paint.SelectMany(p => p.Lines).Select(l => db.Lines.First(x => x.ID == l)).Select(l => new { l.BrandID, l.ID, l.Name, CustomerPaintLineID = l.ID })
            },
            PaintLines = Catalogue(_ => true),
            Relationships = c.Relationships.Select(r => new
            {
                CustomerRelationshipID = r.Id, RelationshipCustomer = new { CustomerID = r.DistributorId, CustomerName = db.Distributors.FirstOrDefault(d => d.ID == r.DistributorId)?.Name }
            }),
            TerritoryManagers = db.Assignees.Where(a => c.Territories.Any(a.Territories.Contains)).Select(a => new { ID = a.UserID, Name = a.FullName })
                .Prepend(new { ID = int.Parse(q.User.Id), Name = q.User.Name }),
            db.Reasons,
            CustomerStatuses = win ? new[] { StatusRow(active) } : new[] { StatusRow(competitive), StatusRow(active) }
        };
    }

    /// <summary>Records the win or loss and applies its status, switches, figures, paint shares and distributor changes.</summary>
    object SaveWinLoss(Req q)
    {
        var b = q.Body;
        var c = Customer((int)b["CustomerId"]);
        if (c == null)
            return Results.NotFound();
        var record = b["CustomerWinsAndLosses"][0];
        c.WinLosses.Add(new WinLoss
        {
            Type = (int)record["WinLossType"], Date = DateTime.Parse(record["WinLossDate"].ToString(), CultureInfo.InvariantCulture),
            LineId = (int)record["PaintLineId"], ReasonId = (int)record["WinLossReasons"][0]["ReasonId"], Comment = record["OtherReasonComment"]?.ToString()
        });
        c.StatusId = db.Statuses.FirstOrDefault(s => s.Id == b["CustomerStatusId"]?.ToString())?.Id ?? c.StatusId;
        (c.Applications, c.Actions) = (Assigned(b["CustomerApplications"]), Assigned(b["CustomerActions"]));
        SetExtended(c, b);
        foreach (var p in b["CustomerPaintBrands"]?.AsArray() ?? new JsonArray())
        {
            var share = c.Paint.FirstOrDefault(x => x.BrandId == (int)p["PaintBrandId"]);
            if ((int)p["Action"] == Deleted)
                c.Paint.Remove(share);
            else if (share == null)
                c.Paint.Add(new Share { BrandId = (int)p["PaintBrandId"], Percentage = (int)p["PaintBrandPercentage"] });
            else
                share.Percentage = (int)p["PaintBrandPercentage"];
        }
        foreach (var l in b["CustomerPaintLines"]?.AsArray() ?? new JsonArray())
            if (c.Paint.FirstOrDefault(x => x.BrandId == (int)l["PaintBrand"]["PaintBrandId"]) is { } share)
                if ((int)l["Action"] == Deleted)
                    share.Lines.Remove((int)l["PaintLineId"]);
                else if (!share.Lines.Contains((int)l["PaintLineId"]))
                    share.Lines.Add((int)l["PaintLineId"]);
        foreach (var r in b["Relationships"]?.AsArray() ?? new JsonArray())
            if ((int)r["Action"] == Deleted)
                c.Relationships.RemoveAll(x => x.Id == (int)r["CustomerRelationshipId"]);
            else if ((int)r["CustomerRelationshipId"] == -1)
                c.Relationships.Add(new Relationship { Id = c.Relationships.Select(x => x.Id).DefaultIfEmpty(0).Max() + 1, DistributorId = (int)r["RelationshipCustomer"]["CustomerId"] });
        c.Modified = DateTime.Today;
        return new { WizardStatus = "Completed" };
    }

    // ---- data.json ----

    class Db
    {
        public string MinAppVersion; public int TokenSeconds; public double SearchRadius; public string NewCustomerStatusId;
        public List<User> Users; public Dictionary<string, string> Strings;
        public List<Node> Segments, Zones, Regions, Territories;
        public List<Item> States, CustomerTypes; public Dictionary<string, List<Item>> ShopTypes;
        public List<Status> Statuses; public List<Category> Categories; public List<Component> Components;
        public List<Option> Applications, Actions, Manufacturers, Reasons;
        public List<Brand> Brands; public List<Line> Lines; public List<Distributor> Distributors;
        public List<Cust> Customers; public List<Contact> Contacts; public List<Event> Events;
        public List<EventType> EventTypes; public List<EventStatus> EventStatuses; public List<Assignee> Assignees; public JsonArray SurveyQuestions;
    }
    class User { public string Id, Pin, Name, Email, CountryName; public int CountryId, DefaultTerritory; public List<int> Segments; public List<string> Devices = new(); }
    class Node { public int ID; public string Name; public int? Parent; }
    class Item { public string ID, Name; }
    class Status { public string Id, Value, Text; }
    class Category { public int CategoryId, SubCategoryId; public string Name; }
    class Component { public int ComponentId; public string ComponentName; public JsonNode Rule; }
    class Option { public long ID; public string Name; }
    class Brand { public long ManufactureID, ID; public string Name; }
    class Line { public long BrandID, ID; public string Name; }
    class Distributor { public int TerritoryID, ID; public string Name; }
    class Cust
    {
        public int Id, AddressId, CountryId; public string Name, Address, City, State, StateId, Zip, Country, TypeId, StatusId, AppType, Target;
        public bool ApprovedCollisionTarget, ApprovedCommercialTarget, UnapprovedCollisionTarget, UnapprovedCommercialTarget, Pending;
        public double Latitude, Longitude; public DateTime Modified;
        public List<int> Territories = new(), Categories = new(); public List<long> Applications = new(), Actions = new();
        public Dictionary<string, string> Extended = new(); public List<Share> Paint = new(); public List<Relationship> Relationships = new(); public List<WinLoss> WinLosses = new();
    }
    class Share { public int BrandId, Percentage; public List<int> Lines = new(); }
    class Relationship { public int Id, DistributorId; }
    class WinLoss { public int Type, LineId, ReasonId; public DateTime Date; public string Comment; }
    class Contact
    {
        public int CustomerId, ContactId; public int? BusinessPhoneId, EmailId; public string FirstName, LastName, BusinessPhone, Email;
        public bool PrimaryContact, Active; public DateTime Modified;
    }
    class Event
    {
        public int ActivityId, CustomerId, TypeId, SubTypeId, Segment, ShiftPattern; public string TypeName, SubTypeName, Comments, Status, CreatedBy, CompletedDate;
        public string StartDate, StartTime, EndDate, EndTime, TravelTime, TimeOnsite; public bool JobberPresent, AddToOutlook, FullDay; public List<int> Assignees = new();
    }
    class EventType { public int ActivityTypeId, SegmentId, Admin; public string TypeName, CustomerStatus; public List<SubType> SubTypes = new(); }
    class SubType { public int ActivitySubTypeId; public string SubTypeName; }
    class EventStatus { public string Status, StatusID; }
    class Assignee { public int UserID; public string FullName, Email; public List<int> Territories = new(); }
}
