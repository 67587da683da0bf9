// Stand-in for the Portable.Licensing library, which no package registry serves. It reads a
// licence file's fields but cannot verify a signature, so it refuses every licence:
// AssertValidLicense always yields a failure.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Portable.Licensing.Validation;

namespace Portable.Licensing
{
    public enum LicenseType { Standard }

    public class License
    {
        public string Signature { get; private set; }
        public LicenseType Type { get; private set; }
        public int Quantity { get; private set; }

        public static License Load(string xml)
        {
            var root = XElement.Parse(xml);
            Enum.TryParse((string)root.Element("Type"), out LicenseType type);
            return new License
            {
                Signature = (string)root.Element("Signature"),
                Type = type,
                Quantity = (int?)root.Element("Quantity") ?? 0
            };
        }

        public ValidationChain Validate() => new ValidationChain();
    }
}

namespace Portable.Licensing.Validation
{
    public interface IValidationFailure
    {
        string Message { get; set; }
        string HowToResolve { get; set; }
    }

    public class GeneralValidationFailure : IValidationFailure
    {
        public string Message { get; set; }
        public string HowToResolve { get; set; }
    }

    public class LicenseExpiredValidationFailure : IValidationFailure
    {
        public string Message { get; set; }
        public string HowToResolve { get; set; }
    }

    public class ValidationChain
    {
        /// <summary>
        /// The key is ignored and nothing is checked in this stub, whereas Portable.Licensing's
        /// Signature step checks the licence signature against that public key.
        /// </summary>
        public ValidationChain Signature(string publicKey) => this;
        public ValidationChain And() => this;
        public ValidationChain ExpirationDate() => this;

        public IEnumerable<IValidationFailure> AssertValidLicense()
        {
            yield return new GeneralValidationFailure
            {
                Message = "The licence signature cannot be verified.",
                HowToResolve = "This build cannot validate licences."
            };
        }
    }
}
