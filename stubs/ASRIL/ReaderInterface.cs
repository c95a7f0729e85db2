// Stand-in for the document reader's SDK (the device and its SDK can't be had here).
// The document lying on the reader is a text file named by the environment variable
// ASRIL_DOCUMENT: one Member=value line a field of DocumentData, a date as yyyy-MM-dd, an image as
// the path of a PNG file relative to the document file.

using System;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Drawing;

namespace ASRIL
{
    public enum Gender
    {
        Unknown,
        Male,
        Female
    }

    /// <summary>
    /// The fields read off one document; what the document doesn't hold stays unset.
    /// </summary>
    public class DocumentData
    {
        public string FullName, FirstName, MiddleName, LastName, IDNumber, Restrictions;
        public string ISO_A3, NationalityISO_A3, Address, City, Zip, County, State;
        public string PersonalNumber, PlaceOfBirth, SocialSecurityNumber, TaxNumber, BloodGroup;
        public string Categories, Endorsements, EyesColor, MothersName, FathersName, HairColor;
        public string Height, Limitations, MarriedStatus, MembershipNumber, Profession;
        public string SurnameAtBirth, Type, Weight, ISO_A2, CountryName_EN, CountryShort, Country;
        public string NationalityISO_A2, NationalityShort, Nationality, Nationality_ENG, YearOfBirth;
        public string MRZ1, MRZ2, MRZ3, DocumentType;
        public Gender Gender;
        public DateTime BirthDate, ExpiryDate, IssueDate, CalculatedIssueDate;
        public Image ImageDocumentBack, ImageDocumentFront, ImageFace, ImageSignature;
        public Image ImageDocumentIRFront, ImageDocumentIRBack, ImageDocumentUVFront, ImageDocumentUVBack;
        public Image ImageFront, ImageBack;
    }

    public class ReaderResult
    {
        public DocumentData Data = new DocumentData();
    }

    public class ReaderInterface
    {
        /// <summary>
        /// Reads the document on the reader; throws when there is none. The three scan options
        /// have no meaning for the stand-in.
        /// </summary>
        public ReaderResult Scan(bool option1, bool option2, bool option3)
        {
            string documentFile = Environment.GetEnvironmentVariable("ASRIL_DOCUMENT");
            if (string.IsNullOrEmpty(documentFile) || !File.Exists(documentFile))
            {
                throw new InvalidOperationException("No document on the reader");
            }
            ReaderResult result = new ReaderResult();
            foreach (string line in File.ReadAllLines(documentFile))
            {
                int equals = line.IndexOf('=');
                if (equals < 0) continue;
                FieldInfo field = typeof(DocumentData).GetField(line.Substring(0, equals));
                string value = line.Substring(equals + 1);
                if (field == null) continue;
                if (field.FieldType == typeof(DateTime))
                    field.SetValue(result.Data, DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                else if (field.FieldType == typeof(Gender))
                    field.SetValue(result.Data, Enum.Parse(typeof(Gender), value));
                else if (field.FieldType == typeof(Image))
                    field.SetValue(result.Data, Image.FromFile(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(documentFile)), value)));
                else
                    field.SetValue(result.Data, value);
            }
            return result;
        }
    }
}
