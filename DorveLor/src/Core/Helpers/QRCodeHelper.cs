/*
 * Turns the content of a scanned registration code into a patient record, or points to a booking
 * or patient that already exists. CreateOrOpenPatient passes the content through AesDecryption and
 * deserializes it into a VaccineRegistration. It then checks for an existing booking, first by
 * patient id and then by unique id, and then for an existing patient, each time searching locally
 * first and asking the server only while the device has internet. Only when nothing matches does
 * it build and save a new patient with contact, address, date of birth and medical aid details.
 * The lookup tables below turn the registration's free-text values into ids.
 */
using Acr.UserDialogs;
using CYVOVAN.Core.Models.Mobile;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Repository;
using Repository.Models;
using Repository.Models.DbModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;
using ZXing.Common;
using ZXing.Mobile;

namespace DorveLor.Core.Helpers
{
    /// <summary>
    /// Stateless helper; the lookup tables are private and are read only by CreateOrOpenPatient.
    /// </summary>
    public static class QRCodeHelper
    {

        /// <summary>
        /// Each entry holds a lowercase short code (Item1), a lookup id (Item2) and a full scheme
        /// name (Item3). Every entry has a non-null id, so a short-code match always gives its id
        /// directly.
        /// </summary>
        private static List<Tuple<string, Guid?, string>> MedicalAidSchemes = new List<Tuple<string, Guid?, string>>()
        {
            new Tuple<string, Guid?, string>("aec", new Guid("FDE8F787-2853-4931-8FBD-C877AA2C0EDD"),"AECI MEDICAL AID SOCIETY"),
            new Tuple<string, Guid?, string>("bar", new Guid("ffbcbd85-0d7a-47a3-90fd-5f283089079f"),"BARLOWORLD MEDICAL SCHEME"),
            new Tuple<string, Guid?, string>("bon", new Guid("a6193995-28b1-482c-b73c-baae60b305ab"),"BONITAS MEDICAL FUND"),
            new Tuple<string, Guid?, string>("fdh", new Guid("773cfa01-f432-4b48-90ab-68ac45e5305e"),"FEDHEALTH MEDICAL SCHEME"),
            new Tuple<string, Guid?, string>("gem", new Guid("CE692D01-A45D-4A58-AD86-7CEEA05AF8C9"),"GEMS (GOVERNMENT EMPLOYEE MEDICAL SCHEME)"),
            new Tuple<string, Guid?, string>("hos", new Guid("1f5e634e-2871-405b-bd0d-00584729dd01"),"HOSMED MEDICAL SCHEME"),
            new Tuple<string, Guid?, string>("mms", new Guid("387a2eea-3a68-4397-83aa-4adecafb103d"),"HORIZON MEDICAL SCHEME"),
            new Tuple<string, Guid?, string>("mps", new Guid("ADC23F02-70EE-4A6B-9315-3590D4A8A697"),"MPS (MEDIPOS MEDICAL SCHEME)"),
            new Tuple<string, Guid?, string>("msd", new Guid("d7193fc2-7ab1-4656-895d-59c8071b039a"),"MEDSHIELD MEDICAL SCHEME"),
            new Tuple<string, Guid?, string>("cda", new Guid("8f9f7e56-55cc-43ea-8c5c-d717ff53b312"),"MBMED MEDICAL AID FUND"),
            new Tuple<string, Guid?, string>("nbg", new Guid("481956F7-7E42-49C0-9BB2-9D60FB12D900"),"NEDGROUP MEDICAL AID SCHEME"),
            new Tuple<string, Guid?, string>("par", new Guid("007389ed-0723-46bc-ba8a-a9f24140b5af"),"PARMED MEDICAL AID SCHEME"),
            new Tuple<string, Guid?, string>("plm", new Guid("5005071E-9E5E-4B20-8F3C-E44B7BB22497"),"POLMED (SOUTH AFRICAN POLICE SERVICE)"),
            new Tuple<string, Guid?, string>("sau", new Guid("ba7e95c9-205d-4171-bfb5-89cad9b87d02"),"SABC MEDICAL SCHEME"),
            new Tuple<string, Guid?, string>("smu", new Guid("4ba9c945-c42b-4c5c-8aee-75a77413ade6"),"SAMWUMED")
        };
        /// <summary>
        /// Keys are lowercase, and the registration's IdType is lowercased before lookup, so "RSA
        /// ID" and "rsa id" both match; any other text leaves IdentificationTypeId null.
        /// </summary>
        private static Dictionary<string, Guid> IdTypes = new Dictionary<string, Guid>()
        {
            { "rsa id", Constants.IdentificationTypes.SAId },
            { "passport", Constants.IdentificationTypes.Passport }
        };
        /// <summary>
        /// Same lowercase matching as IdTypes; a gender not in the table, or an empty one, leaves
        /// Gender null on the new patient.
        /// </summary>
        private static Dictionary<string, Guid> Genders = new Dictionary<string, Guid>()
        {
            { "female", Constants.PersonGenders.Female },
            { "male", Constants.PersonGenders.Male },
            { "other",  new Guid("657aabfb-5cee-4e68-bcd7-a4062152300f")}
        };

        /// <summary>
        /// Returns null when the content is null or cannot be decoded. Returns (false, null,
        /// booking) when a Booked booking already exists, (false, patient holding only Id, null)
        /// when a matching patient is found locally or on the server, and (true, new saved patient,
        /// null) otherwise. Callers must check for null before reading the tuple.
        /// </summary>
        public static async Task<Tuple<bool, Patient, ScheduledBooking>> CreateOrOpenPatient(IRepoService<SQLite.SQLiteAsyncConnection> repo, string content, IWebApiComms comms, ISyncDataProvider<SyncAction> sync)
        {
            // Null content yields null rather than a tuple, the same as undecodable content.
            if (content == null)
                return null;

            var registration = default(VaccineRegistration);
            // Any failure in decryption or JSON parsing is swallowed and leaves registration null,
            // which the next check turns into a null result.
            try
            {
                registration = JsonConvert.DeserializeObject<VaccineRegistration>(content.AesDecryption());
            }
            catch
            {
            }
            if (registration == null)
                return null;

            // The patient is built before the duplicate checks because the later patient lookups
            // read its IdentificationTypeId and IdentificationNo. Its Id is reused as PersonId and
            // PatientId for every child record created further down. Empty child objects stand in
            // until real details replace them.
            var patient = new Patient()
            {
                Id = Guid.NewGuid(),
                Datestamp = DateTime.Now,
                FirstName = registration.FirstName,
                LastName = registration.LastName,
                IdentificationTypeId = string.IsNullOrEmpty(registration.IdType) || !QRCodeHelper.IdTypes.ContainsKey(registration.IdType.ToLower()) ? default(Guid?) : QRCodeHelper.IdTypes[registration.IdType.ToLower()],
                IdentificationNo = registration.IdNumber,
                Gender = string.IsNullOrEmpty(registration.Gender) || !QRCodeHelper.Genders.ContainsKey(registration.Gender.ToLower()) ? default(Guid?) : QRCodeHelper.Genders[registration.Gender.ToLower()],
                Email = registration.EmailAddress,
                PublicIdentifier = registration.UniqueId,
                Addresses = new List<Address>(),
                ContactDetails = new List<ContactDetail>(),
                NextOfKins = new List<NextOfKin>(),
                MedicalAids = new List<PatientMedicalAid>(),
                PatientAddress = new Address(),
                PatientAlternativeNumber = new ContactDetail(),
                PatientFirstNextOfKin = new NextOfKin(),
                PatientLatestMedicalAid = new PatientMedicalAid(),
                PatientMobileNumber = new ContactDetail(),
                WorkNumber = new ContactDetail(),
                HomeNumber = new ContactDetail(),
                AppId = App.SelectedProjectId,
                ProjectId = App.SelectedProjectId
            };

            // A registration that carries a patient id is checked for bookings first; a null or
            // empty Guid skips straight to the unique-id check.
            if (registration.PatientId != null && registration.PatientId != Guid.Empty)
            {
                // Takes the newest Booked booking (highest StartTime) for that party. Cancelled or
                // other statuses are ignored, so such a party still falls through to the next
                // checks.
                var existingBookingById = await repo.Database.Table<ScheduledBooking>().Where(o => o.PartyId != null && o.PartyId == registration.PatientId && o.Status == ScheduledBooking.BookingStatusEnum.Booked).OrderByDescending(o => o.StartTime).FirstOrDefaultAsync();
                if (existingBookingById != null)
                    return new Tuple<bool, Patient, ScheduledBooking>(false, null, existingBookingById);

                // The server is asked only with full internet access; offline, the local miss
                // simply leads on to the unique-id search.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var hasOnlineBooking = await comms.PostAsync<Guid?>("api/ScheduledBooking/searchScheduledBookingsForUser", new
                    {
                        UniqueId = registration.UniqueId,
                        PatientId = registration.PatientId
                    });

                    // The server answers with a booking id. A sync is requested for that one
                    // ScheduledBooking, and the booking is then re-read from the local table. If
                    // it is still absent locally, the method continues instead of returning.
                    if (hasOnlineBooking.Success && hasOnlineBooking.Data != null)
                    {
                        await sync.SyncData(new List<SyncAction>()
                        {
                            new SyncAction()
                            {
                                FromBroker = true,
                                MobileDbType = "ScheduledBooking",
                                Type = typeof(ScheduledBooking).AssemblyQualifiedName,
                                AffectedId = hasOnlineBooking.Data
                            }
                        });
                        var existingServerBooking = await repo.Database.Table<ScheduledBooking>().Where(o => o.Id == hasOnlineBooking.Data).FirstOrDefaultAsync();
                        if (existingServerBooking != null)
                            return new Tuple<bool, Patient, ScheduledBooking>(false, null, existingServerBooking);
                    }
                }
            }
            // Second booking search, by the registration's unique id against PublicIdentifier. The
            // comparison ignores case and again keeps only the newest Booked booking.
            if (!string.IsNullOrEmpty(registration.UniqueId))
            {
                var existingBooking = await repo.Database.Table<ScheduledBooking>().Where(o => o.PublicIdentifier != null && o.PublicIdentifier.ToLower() == registration.UniqueId.ToLower() && o.Status == ScheduledBooking.BookingStatusEnum.Booked).OrderByDescending(o => o.StartTime).FirstOrDefaultAsync();
                if (existingBooking != null)
                    return new Tuple<bool, Patient, ScheduledBooking>(false, null, existingBooking);

                // Same online fallback as the patient-id branch, but only the UniqueId is sent to
                // the server.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var hasOnlineBooking = await comms.PostAsync<Guid?>("api/ScheduledBooking/searchScheduledBookingsForUser", new
                    {
                        UniqueId = registration.UniqueId
                    });

                    if (hasOnlineBooking.Success && hasOnlineBooking.Data != null)
                    {
                        await sync.SyncData(new List<SyncAction>()
                        {
                            new SyncAction()
                            {
                                FromBroker = true,
                                MobileDbType = "ScheduledBooking",
                                Type = typeof(ScheduledBooking).AssemblyQualifiedName,
                                AffectedId = hasOnlineBooking.Data
                            }
                        });
                        var existingServerBooking = await repo.Database.Table<ScheduledBooking>().Where(o => o.Id == hasOnlineBooking.Data).FirstOrDefaultAsync();
                        if (existingServerBooking != null)
                            return new Tuple<bool, Patient, ScheduledBooking>(false, null, existingServerBooking);
                    }
                }
            }

            // Looks for a local patient in the selected project whose AppId is that project or
            // null, that has no MasterPartyId, and that has the same identification type and a
            // case-insensitive equal id number.
            var loadedPatient = await repo.Database.Table<Patient>().Where(p =>
                            p.ProjectId == App.SelectedProjectId &&
                            (
                                p.AppId == App.SelectedProjectId ||
                                p.AppId == null
                            ) && p.MasterPartyId == null &&
                            (
                                p.IdentificationTypeId == patient.IdentificationTypeId &&
                                p.IdentificationNo != null && p.IdentificationNo.ToLower() == patient.IdentificationNo.ToLower()
                            )).ToListAsync();

            // On a local match, a bare Patient holding only the found Id is returned; nothing is
            // written. If several rows match, the first is used.
            if (loadedPatient.Count > 0)
                return new Tuple<bool, Patient, ScheduledBooking>(false, new Patient()
                {
                    Id = loadedPatient.First().Id
                }, null);

            // The server patient search runs only when no local patient was found and internet is
            // available.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var recommendedPatientMap = new VMPatient();

                // Both filters are combined with AndAlso, so the server must match id number and
                // id type together. A null type is sent as the empty string from ToString.
                var filters = new List<PropertyFilters>()
                {
                    new PropertyFilters()
                    {
                        ColumnName = "identificationNo",
                        FilterValue = patient.IdentificationNo,
                        WhereFilterType = WhereFilterType.Equals,
                        WhereExpressionType = WhereExpressionType.AndAlso
                    }
                    , new PropertyFilters()
                    {
                        ColumnName = "identificationTypeId",
                        FilterValue = patient.IdentificationTypeId.ToString(),
                        WhereFilterType = WhereFilterType.Equals,
                        WhereExpressionType = WhereExpressionType.AndAlso
                    }
                };
                // The public identifier filter uses Contains, not Equals, and is added only when
                // the registration supplied a unique id.
                if (!string.IsNullOrEmpty(patient.PublicIdentifier))
                    filters.Add(new PropertyFilters()
                    {
                        ColumnName = "publicIdentifier",
                        FilterValue = patient.PublicIdentifier,
                        WhereFilterType = WhereFilterType.Contains,
                        WhereExpressionType = WhereExpressionType.AndAlso
                    });

                // Only the first page of up to 10 results is requested, because just the first
                // hit's Id is used.
                var lookupRequest = new SearchParams()
                {
                    StartCount = 0,
                    PageSize = 10,
                    SelectedColumns = recommendedPatientMap.FilterColumns,
                    Filters = filters,
                    Sort = new PropertySort()
                };
                // The project id goes in a "project" header as well as in the query context.
                var result = await comms.PostAsync<List<VMPatient>>("api/patient/lazy", lookupRequest, "", new Dictionary<string, string>() { { "project", App.SelectedProjectId.ToString() } });
                if (result.Success && result.Data.Count > 0)
                    return new Tuple<bool, Patient, ScheduledBooking>(false, new Patient()
                    {
                        Id = result.Data.First().Id
                    }, null);
            }

            // A mobile number replaces the empty placeholder with a Cell contact detail linked to
            // the new patient by PersonId.
            if (!string.IsNullOrEmpty(registration.MobileNumber))
            {
                patient.PatientMobileNumber = new ContactDetail()
                {
                    ContactDetailTypeId = Constants.ContactDetailTypes.Cell.Value,
                    Id = Guid.NewGuid(),
                    Datestamp = DateTime.Now,
                    PersonId = patient.Id,
                    Status = (byte)1,
                    ContactNo = registration.MobileNumber
                };
            }
            // An address is created only when a suburb or city is given. A postal code or province
            // alone is not enough.
            if (!string.IsNullOrEmpty(registration.Suburb) || !string.IsNullOrEmpty(registration.City))
            {
                // provinceId stays "" when no province is given, and becomes null when the given
                // name has no lookup row; the ?. on the next assignment handles the null case.
                var provinceId = "";
                if (registration.Province != null)
                {
                    // Province names are matched case-insensitively within the selected project's
                    // province lookup group. The lookup's LookupId, not its name, is stored.
                    var loadedProvince = await repo.Database.Table<LookupValue>().Where(z =>
                                    z.ProjectId == App.SelectedProjectId && z.LookupValueGroupId == Constants.LookupValueGroupTypes.ADDRESS_PROVINCE && z.Name.ToLower() == registration.Province.ToLower()).FirstOrDefaultAsync();
                    provinceId = loadedProvince?.LookupId.ToString();
                }

                patient.PatientAddress = new Address()
                {
                    AddressTypeId = Constants.AddressTypes.PhysicalAddress.Value,
                    Id = Guid.NewGuid(),
                    Datestamp = DateTime.Now,
                    PersonId = patient.Id,
                    Status = (byte)1,
                    Line3 = registration.City,
                    Line2 = registration.Suburb,
                    Code = registration.PostalCode,
                    Line4 = provinceId?.ToLower()
                };
            }
            // The date of birth is parsed with the invariant culture, so "1990-05-12" parses the
            // same on every device locale. If parsing fails, DOB stays unset.
            if (DateTime.TryParse(registration.DateOfBirth, CultureInfo.InvariantCulture, DateTimeStyles.None, out var birthDate))
                patient.DOB = birthDate;

            // For a South African id, values decoded from the id number override the form's date
            // of birth and gender. A missing or MinValue date from the decoder leaves the parsed
            // DOB in place.
            if (patient.IdentificationTypeId == Constants.IdentificationTypes.SAId)
            {
                var saId = Patient.DecodeSAIdNumber(patient.IdentificationNo);
                if (saId.Dob != null && saId.Dob != DateTime.MinValue)
                    patient.DOB = saId.Dob;

                if (saId.Gender != null)
                    patient.Gender = saId.Gender;

                if (saId.Nationality != null)
                    patient.Nationality = saId.Nationality;

                if (saId.Age != null)
                    patient.Age = saId.Age;
            }

            // SetExtraFormValues runs before the save loops. The Addresses and ContactDetails
            // collections are saved one by one before the patient itself is saved with its
            // children.
            patient.SetExtraFormValues();
            if (patient.Addresses != null)
                foreach (var address in patient.Addresses)
                    await repo.InsertOrUpdate(address);

            if (patient.ContactDetails != null)
                foreach (var contactDetail in patient.ContactDetails)
                    await repo.InsertOrUpdate(contactDetail);

            await repo.InsertOrUpdateWithChildrenAsync(patient);

            // Medical aid handling runs if a dependant code or member number is present, or if a
            // scheme is named. For example, a member number "123" with no scheme still creates a
            // medical aid record, with a null MedicalAidId.
            if (!(string.IsNullOrEmpty(registration.MedicalAidDependantCode) && string.IsNullOrEmpty(registration.MedicalAidNumber)) || !string.IsNullOrEmpty(registration.MedicalAidScheme))
            {
                Guid? medicalAidId = default(Guid?);
                // medicalAidId stays null when no scheme text is given.
                if (!string.IsNullOrEmpty(registration.MedicalAidScheme))
                {
                    // The short code is matched against the lowercased, trimmed input. For
                    // example, " BON " becomes "bon" and takes that entry's id.
                    var matchedByShortCode = MedicalAidSchemes.FirstOrDefault(o => o.Item1.ToLower() == registration.MedicalAidScheme.ToLower().Trim());
                    if (matchedByShortCode != null && matchedByShortCode.Item2.HasValue)
                        medicalAidId = matchedByShortCode.Item2;
                    else
                    {
                        // If there is no short-code match, the input is compared with the full
                        // names. A full-name hit takes its id from the medical aid lookup table by
                        // name, and stays null if that lookup row is missing.
                        var matchedByFullName = MedicalAidSchemes.FirstOrDefault(o => o.Item3.ToLower().Trim() == registration.MedicalAidScheme.ToLower().Trim());
                        if (matchedByFullName != null)
                        {
                            var loaded = await repo.Database.Table<LookupValue>().Where(z =>
                                z.LookupValueGroupId == Constants.LookupValueGroupTypes.PERSON_MEDIAL_AIDS && z.Name.ToLower().Trim() == matchedByFullName.Item3.ToLower().Trim()).FirstOrDefaultAsync();

                            if (loaded != null)
                                medicalAidId = loaded.LookupId;
                        }
                        else medicalAidId = new Guid("6BA010FE-9EC9-4765-AF87-2C781EF359AB");
                    }
                }

                // The raw scheme text is kept as MedicalAidName even when an id was resolved.
                patient.PatientLatestMedicalAid = new PatientMedicalAid()
                {
                    MedicalAidId = medicalAidId,
                    MedicalAidDependantCode = registration.MedicalAidDependantCode,
                    MedicalAidNumber = registration.MedicalAidNumber,
                    MedicalAidName = registration.MedicalAidScheme,
                    MedicalAidOptionCode = registration.MedicalAidPlan,
                    Id = Guid.NewGuid(),
                    Datestamp = DateTime.Now,
                    PatientId = patient.Id,
                    Status = (byte)1
                };

                // Records a true answer to the fixed "are you on a medical aid" control for this
                // patient. The answer is saved last, after the medical aid rows.
                var areYouOnMedicalAidAnswer = new QuestionnaireGroupAnswer()
                {
                    Id = Guid.NewGuid(),
                    Datestamp = DateTime.Now,
                    QuestionnaireGroupId = new Guid("55324E2D-6676-4BAB-9475-B0EB0D0900CE"),
                    PartyId = patient.Id,
                    QuestionnaireItemPropertyItemAnswers = new List<QuestionnaireItemPropertyItemAnswer>()
                    {
                        new QuestionnaireItemPropertyItemAnswer()
                        {
                            Id = Guid.NewGuid(),
                            Datestamp = DateTime.Now,
                            Status = (byte)1,
                            BitValue = true,
                            QuestionnaireItemPropertyItemId = Constants.FixedControlIds.AreYouOnMedicalAidControlId
                        }
                    },
                    ServerCreated = false
                };
                // SetExtraFormValues is called again after PatientLatestMedicalAid has been
                // replaced, ahead of the second patient save.
                patient.SetExtraFormValues();
                await repo.InsertOrUpdateWithChildrenAsync(patient, true, false, "Patient");
                if (patient.MedicalAids != null)
                    foreach (var medicalAid in patient.MedicalAids)
                    {
                        // Entries with no id, name, dependant code, member number or option code
                        // are skipped, so empty placeholders are never stored as medical aid rows.
                        if (!medicalAid.MedicalAidId.HasValue && string.IsNullOrEmpty(medicalAid.MedicalAidName) && string.IsNullOrEmpty(medicalAid.MedicalAidDependantCode) && string.IsNullOrEmpty(medicalAid.MedicalAidNumber) && string.IsNullOrEmpty(medicalAid.MedicalAidOptionCode)) continue;
                        await repo.InsertOrUpdate(medicalAid, true);
                    }

                await repo.InsertOrUpdateWithChildrenAsync(areYouOnMedicalAidAnswer, true);
            }

            // Reached only when the registration created a new patient; true marks it as newly
            // created.
            return new Tuple<bool, Patient, ScheduledBooking>(true, patient, null);
        }
    }
}
