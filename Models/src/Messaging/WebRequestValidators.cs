using System;
using System.Globalization;
using System.Windows.Controls;
using Models.ViewValidation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Models.ViewValidation
{
    /// <summary>The checks behind the web request validation rules of a run program.</summary>
    public static class WebRequestValidation
    {
        public static bool IsHttpUrl(string text)
        {
            return Uri.TryCreate(text?.Trim(), UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>Null when the body is empty, not JSON-shaped, or well-formed JSON; otherwise the parser's message.</summary>
        public static string JsonError(string body)
        {
            var text = body?.Trim();
            if (string.IsNullOrEmpty(text) || !(text.StartsWith("{") || text.StartsWith("["))) return null;
            try
            {
                JToken.Parse(text);
                return null;
            }
            catch (JsonReaderException ex)
            {
                return ex.Message;
            }
        }
    }
}

namespace Models.ViewValidationRules
{
    /// <summary>The url of a web request run program must be an absolute http or https address.</summary>
    public class NewRunProgram_WebRequest_UrlValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var text = value as string;
            if (string.IsNullOrWhiteSpace(text))
                return new ValidationResult(false, StaticTranslations.Instance.Translate("The url is missing"));
            return WebRequestValidation.IsHttpUrl(text)
                ? ValidationResult.ValidResult
                : new ValidationResult(false, StaticTranslations.Instance.Translate("The url must start with http:// or https://"));
        }
    }

    /// <summary>A web request body that starts as JSON must be well-formed JSON.</summary>
    public class NewRunProgram_WebRequest_BodyValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var error = WebRequestValidation.JsonError(value as string);
            return error == null
                ? ValidationResult.ValidResult
                : new ValidationResult(false, StaticTranslations.Instance.Translate("The body is not valid JSON") + ": " + error);
        }
    }
}
