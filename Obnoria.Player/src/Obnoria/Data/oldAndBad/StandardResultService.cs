/*
 * Result types and XML hydration for service replies built around a result element with a success
 * flag, an error list and optional user data. HydrateResponse and HydrateUser each read only the
 * first matching element and fill missing values with the defaults passed to ParseUtility. The
 * login service calls HydrateResponse first and calls HydrateUser only when Success is true.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;

namespace Obnoria.Data.oldAndBad
{
    public class StandardResult
    {
        public bool Success { get; set; }
        public List<StandardResultError> Errors { get; set; }
    }

    /// <summary>
    /// Base for results that carry an order id; VoucherResult and RedirectResult add voucher
    /// discount and redirect details.
    /// </summary>
    public class ExtendedResult
    {
        public string OrderId { get; set; }
    }

    public class VoucherResult : ExtendedResult
    {
        public bool IsDiscountVoucher { get; set; }
        public double DiscountAmount { get; set; }
        public long ProductProviderId { get; set; }
    }

    public class RedirectResult : ExtendedResult
    {
        public string RedirectUrl { get; set; }
    }

    public class StandardResultError
    {
        public string Type { get; set; }
        public string Message { get; set; }
    }

    public class StandardResultService
    {
        public static StandardResult HydrateResponse(XDocument pXml)
        {
            // The query is deferred, and ElementAt(0) below builds only the first result element
            // found anywhere in the document. Any later result elements are ignored.
            var results =
                from result in pXml.Descendants("result")
                select new StandardResult
                {
                    // A missing success element yields false, so an unreadable reply counts as a
                    // failure.
                    Success = ParseUtility.ParseBool(result.Element("success"), false),
                    Errors =
                    (
                        from errors in result.Descendants("errors")
                        from error in errors.Descendants("error")
                        select new StandardResultError
                        {
                            Type = ParseUtility.ParseString(error.Attribute("type"), string.Empty).Trim(),
                            Message = ParseUtility.ParseString(error.Element("message"), string.Empty).Trim()
                        }
                    ).ToList()
                };

            // Throws ArgumentOutOfRangeException when the document has no result element.
            return results.ElementAt(0);
        }

        public static User HydrateUser(XDocument pXml)
        {
            var results =
                from result in pXml.Descendants("result")
                from user in result.Descendants("user")
                select new User
                {
                    // -1 marks a missing member id.
                    Id = ParseUtility.ParseInt(user.Element("memberid"), -1),
                    Username = ParseUtility.ParseString(user.Element("username"), String.Empty),
                    Firstname = ParseUtility.ParseString(user.Element("firstname"), String.Empty),
                    Lastname = ParseUtility.ParseString(user.Element("lastname"), String.Empty),
                    Mobile = ParseUtility.ParseString(user.Element("mobile"), String.Empty),
                    Email = ParseUtility.ParseString(user.Element("email"), String.Empty),
                    Nickname = ParseUtility.ParseString(user.Element("nick"), string.Empty),
                    Token = ParseUtility.ParseString(user.Element("token"), string.Empty),
                    LowSecurityToken = ParseUtility.ParseString(user.Element("lowsecuritytoken"), string.Empty)
                };

            return results.ElementAt(0);
        }
    }
}
