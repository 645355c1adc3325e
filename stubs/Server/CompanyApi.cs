// Stands in for the web API's Company and Download controllers: the brand (CompanyInfo with its
// metadata) and feature mask from seed.json, help info, company pages (home banners), images,
// company documents (GET download), and patient statements (POST download).
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace TorvaNia.Server
{
    public sealed partial class ServerState
    {
        void RegisterCompany()
        {
            Route("Company/GetBrand", GetBrand);
            Route("Company/GetBrandByCompanyID", GetBrand);
            Route("Company/GetFeatures", c => Features);
            Route("Company/GetHelpInfo", c => Company["_help"]?.DeepClone());
            Route("Company/GetCompanyPages", c => new JArray(Pages.Select(Data.Public)));
            Route("Company/GetAllCompanyDocuments", c => new JArray(Documents.Select(Data.Public)));
            Route("Company/GetCompanyDocument", GetCompanyDocument);
            Route("Company/GetImage", GetImage);
            Route("Download/Get", GetStatement);
        }

        /// <summary>The brand; an app older than "_minAppVersion" gets vcForceUpgradeMessage.</summary>
        object GetBrand(Call c)
        {
            var info = Data.Public(Company);
            info["Pages"] = new JArray(Pages.Select(Data.Public));
            if (Version.TryParse(Data.S(Company, "_minAppVersion"), out var min)
                && Version.TryParse(c.Str("vcAppVersion"), out var app) && app < min)
            {
                info["vcForceUpgradeMessage"] = $"This version of the app is no longer supported. Please upgrade to version {min} or later.";
            }
            return info;
        }

        /// <summary>GET ?dID=n: the document's bytes, or an envelope (beginning {"success") when unknown.</summary>
        object GetCompanyDocument(Call c)
        {
            int.TryParse(c.Query["dID"], out int id);
            var doc = Documents.FirstOrDefault(d => Data.ToInt(d["dID"]) == id);
            if (doc == null)
            {
                throw new ApiError(-1, "Document not found.");
            }
            return new FileReply { Bytes = Encoding.UTF8.GetBytes(Data.S(doc, "_content") ?? ""), ContentType = Data.S(doc, "_contentType") ?? "text/html" };
        }

        /// <summary>An image of seed.json's "images" by name (?name= or the body's vcImageName):
        /// banners, drug pictures.</summary>
        object GetImage(Call c)
        {
            string name = c.Query["name"].ToString();
            name = string.IsNullOrEmpty(name) ? c.Str("vcImageName") : name;
            if (name == null || !Images.TryGetValue(name, out var base64))
            {
                throw new ApiError(-1, "Image not found.");
            }
            return new FileReply { Bytes = Convert.FromBase64String(base64), ContentType = "image/png" };
        }

        /// <summary>A plain-text statement of a patient's prescriptions (for a logged-in user who
        /// holds the patient).</summary>
        object GetStatement(Call c)
        {
            Guid token = c.Guid("idPatientToken");
            var patient = Patients.FirstOrDefault(p => Data.G(p, "idPatientToken") == token);
            if (patient == null || !Logins.Any(l => l.Patients.Contains(token) && Sessions.Values.Any(s => s.idUserToken == l.idUserToken && s.Expires >= DateTime.Now)))
            {
                throw new ApiError(-1, "No statement is available for this patient.");
            }
            var text = new StringBuilder($"Statement for {patient["vcFirstName"]} {patient["vcLastName"]}\n");
            foreach (var rx in patient["_prescriptions"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
            {
                text.AppendLine($"Rx {rx["rxNum"]}  {rx["drugName"]}  {rx["lastSold"]}  ${rx["patientPay"]}");
            }
            return new FileReply { Bytes = Encoding.UTF8.GetBytes(text.ToString()), ContentType = "text/plain" };
        }
    }
}
