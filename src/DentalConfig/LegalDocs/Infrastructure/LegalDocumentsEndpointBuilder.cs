/*
 * Builds the GET URL for the legal documents server. The path segment is either a named
 * single-document endpoint or "custom". Product, branding, channel, language and engine build go
 * into the query string, along with client session metadata from ErrorReporting. BaseUrl must be
 * set before Build is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace DentalConfig.LegalDocs.Infrastructure;

public class LegalDocumentsEndpointBuilder
{
    public string BaseUrl { get; init; }

    internal const string QueryParameterLoginUserHash = "loginUserHash";
    internal const string QueryParameterClientStartGuid = "clientStartGuid";
    internal const string QueryParameterClientStartTime = "clientStartTime";

    private static readonly HashSet<string> SingleDocEndpoints 
        = new (StringComparer.OrdinalIgnoreCase) { "privacy", "cookies", "eula", "terms" };

    public string Build(string product, 
        string productVersion,
        string brandingId,
        string channelId,
        string languageId, 
        string licenseModel, 
        int engineBuild,
        IEnumerable<string> docs)
    {
        // An empty parsed query collection is used because its ToString URL-encodes every key and
        // value, and the final interpolation relies on that.
        NameValueCollection queryParams = HttpUtility.ParseQueryString(string.Empty);
        queryParams["product"] = product;
        queryParams["productVersion"] = productVersion;
        queryParams["brandingId"] = brandingId;
        queryParams["channelId"] = channelId;
        queryParams["languageId"] = languageId;
        queryParams["engineBuild"] = engineBuild.ToString();
        // A null or blank license model leaves the parameter out of the URL entirely.
        if (!string.IsNullOrWhiteSpace(licenseModel))
        {
            queryParams["licenseModel"] = licenseModel;
        }
        queryParams[QueryParameterLoginUserHash] = ErrorReporting.GetMetaData("WebPortalClient.LoginUserHash");
        queryParams[QueryParameterClientStartGuid] = ErrorReporting.StartGuid;
        queryParams[QueryParameterClientStartTime] = ErrorReporting.StartTime.ToString("O");    // ISO 8601 for the server's TryParseInvariant

        var docsList = docs.ToList();
        string endpoint = ResolveEndpoint(docsList);
        
        // Only the custom endpoint needs the document list; a named endpoint already identifies
        // the single document.
        if (endpoint == "custom")
        {
            queryParams["docs"] = string.Join(",", docsList);
        }

        // Trimming a trailing slash from BaseUrl avoids a double slash before "v1".
        return $"{BaseUrl.TrimEnd('/')}/v1/{endpoint}?{queryParams}";
    }

    /// <summary>
    /// A dedicated endpoint is used only for exactly one document whose name is in the set,
    /// compared case-insensitively and returned in lowercase. For example, ["EULA"] gives "eula",
    /// while ["eula","terms"], ["faq"] or an empty list give "custom".
    /// </summary>
    private static string ResolveEndpoint(List<string> docs)
    {
        if (docs.Count == 1)
        {
            string doc = docs[0];
            if (SingleDocEndpoints.Contains(doc))
            {
                return doc.ToLowerInvariant();
            }
        }

        return "custom";
    }
}
