/*
 * Wraps each web-service call as a form-encoded POST. Every public method passes its own name and
 * its arguments to Post, which builds the body and sends it to the server address plus api/ plus
 * that name through one shared HttpClient. Field names come from nameof on the parameters, so
 * renaming a method or a parameter changes what the server receives. Callers get the raw
 * HttpResponseMessage and must check its status and read its body themselves; nothing here retries
 * or catches errors.
 */
namespace IxbeVan.Helpers;

// Every call to the club's web service: a form POST to {server}api/{MethodName}
public static class TalkToServer
{
    /// <summary>
    /// One client for the whole app, reused by every call so connections are pooled rather than
    /// opened per request.
    /// </summary>
    static readonly HttpClient client = new HttpClient();

    // The server address is a setting (environment variable IXBEVAN_SERVER), read on each call
    static string Server
    {
        get
        {
            // Read on every access, so a change to the variable takes effect on the next call. An
            // unset, empty or blank value falls back to the built-in address.
            var server = Environment.GetEnvironmentVariable("IXBEVAN_SERVER");
            if (string.IsNullOrWhiteSpace(server))
                server = "https://api.club.example/";
            // Ensures a trailing slash before api/ is appended: a value ending in v1 becomes v1/,
            // so the call goes to v1/api/GetClubInfo and not v1api/GetClubInfo.
            return server.EndsWith("/") ? server : server + "/";
        }
    }

    static Task<HttpResponseMessage> Post(string methodName, params (string Name, string Value)[] parameters)
    {
        // Null values are sent as empty fields rather than left out, so every named field is
        // always posted; FormUrlEncodedContent percent-encodes both names and values.
        var content = new FormUrlEncodedContent(parameters.Select(p => new KeyValuePair<string, string>(p.Name, p.Value ?? "")));
        // The task is not awaited here but handed to the caller, so a network failure surfaces as
        // an exception when the caller awaits it.
        return client.PostAsync(Server + "api/" + methodName, content);
    }

    /// <summary>
    /// The credentials travel in the POST body, not in the URL.
    /// </summary>
    public static Task<HttpResponseMessage> GetClubInfo(string username, string password) =>
        Post(nameof(GetClubInfo), (nameof(username), username), (nameof(password), password));

    public static Task<HttpResponseMessage> OneSignalSubscriptionLogger(string skpNumber, string subscriptionId, string action, string device) =>
        Post(nameof(OneSignalSubscriptionLogger), (nameof(skpNumber), skpNumber), (nameof(subscriptionId), subscriptionId), (nameof(action), action), (nameof(device), device));

    public static Task<HttpResponseMessage> CheckUsernameAndSKP(string username, string skpOrPmb) =>
        Post(nameof(CheckUsernameAndSKP), (nameof(username), username), (nameof(skpOrPmb), skpOrPmb));

    public static Task<HttpResponseMessage> CreateOnlineAccount(string username, string password, string email, string skpNumber) =>
        Post(nameof(CreateOnlineAccount), (nameof(username), username), (nameof(password), password), (nameof(email), email), (nameof(skpNumber), skpNumber));

    public static Task<HttpResponseMessage> GetServerTime(string username, string token) =>
        Post(nameof(GetServerTime), (nameof(username), username), (nameof(token), token));

    /// <summary>
    /// Posts sixteen string fields. Dates and the interval must already be formatted by the caller,
    /// since nothing here converts them.
    /// </summary>
    public static Task<HttpResponseMessage> CreateMailingInstruction(string iWouldLikeTo, string token, string username, string mmsNumber,
        string memberName, string streetOne, string streetTwo, string cityStateZip, string phone, string email, string message,
        string startDate, string endDate, string mailingFrequency, string deliveryService, string interval) =>
        Post(nameof(CreateMailingInstruction), (nameof(iWouldLikeTo), iWouldLikeTo), (nameof(token), token), (nameof(username), username),
            (nameof(mmsNumber), mmsNumber), (nameof(memberName), memberName), (nameof(streetOne), streetOne), (nameof(streetTwo), streetTwo),
            (nameof(cityStateZip), cityStateZip), (nameof(phone), phone), (nameof(email), email), (nameof(message), message),
            (nameof(startDate), startDate), (nameof(endDate), endDate), (nameof(mailingFrequency), mailingFrequency),
            (nameof(deliveryService), deliveryService), (nameof(interval), interval));

    public static Task<HttpResponseMessage> SendContactUsEmail(string token, string username, string skpNumber, string mmsNumber, string email, string recipient, string message) =>
        Post(nameof(SendContactUsEmail), (nameof(token), token), (nameof(username), username), (nameof(skpNumber), skpNumber),
            (nameof(mmsNumber), mmsNumber), (nameof(email), email), (nameof(recipient), recipient), (nameof(message), message));

    /// <summary>
    /// Posts fifteen fields, including the empty ones, because Post turns nulls into empty strings.
    /// </summary>
    public static Task<HttpResponseMessage> ChangeAccountInfo(string token, string username, string skpNumber, string street1, string street2,
        string city, string state, string zip, string phone, string secondaryName, string oldEmail, string newEmail,
        string secondaryEmail, string secondaryPhone, string comment) =>
        Post(nameof(ChangeAccountInfo), (nameof(token), token), (nameof(username), username), (nameof(skpNumber), skpNumber),
            (nameof(street1), street1), (nameof(street2), street2), (nameof(city), city), (nameof(state), state), (nameof(zip), zip),
            (nameof(phone), phone), (nameof(secondaryName), secondaryName), (nameof(oldEmail), oldEmail), (nameof(newEmail), newEmail),
            (nameof(secondaryEmail), secondaryEmail), (nameof(secondaryPhone), secondaryPhone), (nameof(comment), comment));

    public static Task<HttpResponseMessage> ChangeEmailOrPassword(string token, string username, string changeType, string oldValue, string newValue, string newEmail) =>
        Post(nameof(ChangeEmailOrPassword), (nameof(token), token), (nameof(username), username), (nameof(changeType), changeType),
            (nameof(oldValue), oldValue), (nameof(newValue), newValue), (nameof(newEmail), newEmail));

    public static Task<HttpResponseMessage> GetLastMailingInfo(string username, string token, string mmsNumber, string joined) =>
        Post(nameof(GetLastMailingInfo), (nameof(username), username), (nameof(token), token), (nameof(mmsNumber), mmsNumber), (nameof(joined), joined));

    public static Task<HttpResponseMessage> GetMailPostageHistory(string historyType, string mmsNumber, string token, string username) =>
        Post(nameof(GetMailPostageHistory), (nameof(historyType), historyType), (nameof(mmsNumber), mmsNumber), (nameof(token), token), (nameof(username), username));

    public static Task<HttpResponseMessage> GetImageInfoCombined(string username, string mmsNumber, string token, string archive) =>
        Post(nameof(GetImageInfoCombined), (nameof(username), username), (nameof(mmsNumber), mmsNumber), (nameof(token), token), (nameof(archive), archive));

    public static Task<HttpResponseMessage> GetAnImage(string token, string username, string imageId, string imageType) =>
        Post(nameof(GetAnImage), (nameof(token), token), (nameof(username), username), (nameof(imageId), imageId), (nameof(imageType), imageType));

    public static Task<HttpResponseMessage> ScanWriteAction(string action, string imageId, string mmsNumber, string token, string username) =>
        Post(nameof(ScanWriteAction), (nameof(action), action), (nameof(imageId), imageId), (nameof(mmsNumber), mmsNumber), (nameof(token), token), (nameof(username), username));
}
