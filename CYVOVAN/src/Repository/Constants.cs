/*
 * Fixed identifiers shared across the app, grouped into nested static classes. Guid fields are
 * parsed once when their class is initialised, while Guid properties parse their literal on every
 * read and return an equal value each time. Properties that return objects or collections build a
 * fresh instance on every read, so callers may change what they get without affecting later reads.
 * IEnum pairs a display text with a Guid and converts implicitly to Guid? for comparison with ids.
 * FixedControlIds also gathers its ids into one shared list and a string form of that list.
 */
using Repository.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Repository
{
    public static class Constants
    {
        /// <summary>
        /// Status of a multi-instance row the user removed from a form; such rows are skipped when
        /// the instances are written back.
        /// </summary>
        public const int DeletedItemByUserStatus = 2;

        /// <summary>
        /// Each read builds a new set of eight anonymous objects with Id, Text and Sort, where Sort
        /// runs 1 to 8. The element type is object, so callers need reflection or dynamic to reach
        /// the members. Adding to the returned set changes nothing for the next read.
        /// </summary>
        public static HashSet<object> denominations
        {
            get
            {
                return new HashSet<object>(){
                    new { Id = Guid.Parse("F0D3FCE1-B7A1-4FE5-9D24-8CCE7DFE02F5"), Text = "Stat.", Sort = 1 },
                    new { Id = Guid.Parse("CFB5670D-2BC3-4183-8E2D-163FF1E769FB"), Text = "p.r.n", Sort = 2 },
                    new { Id = Guid.Parse("21A5C81E-7730-4808-A98B-47C9C9AFAC33"), Text = "b.i.d/b.d", Sort = 3 },
                    new { Id = Guid.Parse("12ADBD5B-11DE-4DCA-A1C9-F6AE369CCFFC"), Text = "t.i.d/t.d.s", Sort = 4 },
                    new { Id = Guid.Parse("E809463E-8E90-4795-9712-73260FF077EB"), Text = "q.i.d/q.d.s", Sort = 5 },
                    new { Id = Guid.Parse("707D0690-5B59-46CF-8E29-ABD91801056D"), Text = "Mane", Sort = 6 },
                    new { Id = Guid.Parse("1242888A-B239-45EE-825C-7D48DFA21A08"), Text = "Noct.", Sort = 7 },
                    new { Id = Guid.Parse("773BCD7C-78D0-4ED0-8EB0-9C0B3AAB1D2F"), Text = "Other", Sort = 8 }
                };
            }
        }

        /// <summary>
        /// Each getter returns a new IEnum, so two reads of the same entry are different objects.
        /// Compare them by Value, or through the implicit Guid? conversion, never by reference.
        /// </summary>
        public static class AddressTypes
        {
            public static Constants.IEnum HealthInformation
            {
                get
                {
                    return new Constants.IEnum { Display = "Address for posting health information", Value = Guid.Parse("E2F514DA-B226-4182-8EBB-F7CAFEB5978B") };
                }
            }

            public static Constants.IEnum PhysicalAddress
            {
                get { return new Constants.IEnum { Display = "Physical Address", Value = Guid.Parse("D27CB80E-39B4-4A76-B5BB-248C48265748") }; }
            }

            public static Constants.IEnum PostalAddress
            {
                get { return new Constants.IEnum { Display = "Postal Address", Value = Guid.Parse("C3CF3172-CD35-4D8F-9F7D-94A7F9ECA870") }; }
            }
        }

        /// <summary>
        /// Like AddressTypes, every read returns a new IEnum holding a display text and its Guid.
        /// </summary>
        public static class ContactDetailTypes
        {

            public static Constants.IEnum Work
            {
                get { return new Constants.IEnum { Display = "Work Number", Value = Guid.Parse("82A8D55E-397C-474D-9741-0870D1926C5C") }; }
            }

            public static Constants.IEnum Cell
            {
                get { return new Constants.IEnum { Display = "Cell", Value = Guid.Parse("EEF4EF75-2328-4655-B994-2D5FB263E2C5") }; }
            }

            public static Constants.IEnum AlternativeNumber
            {
                get { return new Constants.IEnum { Display = "Alternative Number", Value = Guid.Parse("E72E0758-579E-4278-B0DA-BE058B6AD111") }; }
            }

            public static Constants.IEnum Email
            {
                get { return new Constants.IEnum { Display = "Email", Value = Guid.Parse("358EFB1E-0E73-4595-B6E7-60C6F1C0AB2F") }; }
            }

            public static Constants.IEnum Home
            {
                get { return new Constants.IEnum { Display = "Home Number", Value = Guid.Parse("DAAC8877-F320-4B52-9F1E-F55D442AB42E") }; }
            }

            public static Constants.IEnum PublicContactNumber
            {
                get { return new Constants.IEnum { Display = "Public Contact Number", Value = Guid.Parse("038645E1-BD7D-4019-9805-680C0030421F") }; }
            }
        }

        /// <summary>
        /// Static fields, parsed once when the class is first used; Guid.Parse accepts both the
        /// upper- and lower-case literals used here.
        /// </summary>
        public static class QuestionnaireLookupTypes
        {
            public static Guid ConsultationPremises = Guid.Parse("079F3DF6-F85D-4B48-B694-416EC80DCE40");
            public static Guid WoundcareStockItems = Guid.Parse("C00F7257-C9FD-422D-942B-4EB135863DB2");
            public static Guid LookupValues = Guid.Parse("3BE9D12C-B209-4208-B68A-727B67790D28");
            public static Guid Default = Guid.Parse("ec1faea0-bab8-4d77-9e96-bb72c5c4289d");
        }

        /// <summary>
        /// Each property parses its literal on every read; Guid is a value type, so callers always
        /// get their own copy of an equal value.
        /// </summary>
        public static class LookupValueGroupTypes
        {

            public static Guid CONTACT_DETAIL_TYPE
            {
                get { return Guid.Parse("D22DE3AD-F7C7-4052-A8A1-48AF5E47525B"); }
            }

            public static Guid PERSON_GENDER
            {
                get { return Guid.Parse("C018DE15-03AA-406A-9F55-7611F3A0F509"); }
            }

            public static Guid PERSON_RACE
            {
                get { return Guid.Parse("FB1D0393-BDE9-49F9-ACCB-9193E07354BD"); }
            }

            public static Guid PERSON_IDENTIFICATION_TYPE
            {
                get { return Guid.Parse("86D5FAD7-8DE4-4274-BA12-D2B90F7E893C"); }
            }

            public static Guid PERSON_NO_IDENTIFICATION_TYPE
            {
                get { return Guid.Parse("EF1D7288-BB9F-49F0-806C-8EF9AA79454C"); }
            }

            public static Guid PERSON_NATIONALITY
            {
                get { return Guid.Parse("675CD6AB-71FA-4CFA-9070-D5027183E26F"); }
            }

            public static Guid PERSON_TITLE
            {
                get { return Guid.Parse("30BE9E16-F198-45BB-9B4F-FDB50D00BF02"); }
            }

            public static Guid ADDRESS_PROVINCE
            {
                get { return Guid.Parse("CCD277C3-58B0-4874-8DF6-CB8345AF82F5"); }
            }

            public static Guid ADDRESS_CITY
            {
                get { return Guid.Parse("B4CD14D8-8D4E-49EF-A2AE-4946B7D76FA4"); }
            }

            public static Guid PERSON_MEDIAL_AIDS
            {
                get
                {
                    return Guid.Parse("F9FA004B-B5CD-4E8C-BABC-BD88125EBE86");
                }
            }

            public static Guid HOSPITALS
            {
                get
                {
                    return Guid.Parse("3D80E99F-4B61-4852-90A7-802AFD325764");
                }
            }

            public static Guid SALES_TERRITORIES
            {
                get
                {
                    return Guid.Parse("7258925B-F16A-4D06-B016-FCFB983BBA84");
                }
            }

            public static Guid CHRONIC_ACUTE
            {
                get
                {
                    return Guid.Parse("90F874E8-9C8C-47DB-8CD1-C229751047A2");
                }
            }

            public static Guid WOUND_BED_COLOUR
            {
                get
                {
                    return Guid.Parse("293F9D48-738B-4D37-85A2-A56C4EA23715");
                }
            }

            public static Guid EXUDATE_LEVEL
            {
                get
                {
                    return Guid.Parse("E41B22DF-FBFA-4D7F-BE2A-168E7D062433");
                }
            }

            public static Guid PERSON_LANGUAGE
            {
                get
                {
                    return Guid.Parse("7A19EA1B-64D8-41D5-B7DA-C713E5AEDAA5");
                }
            }

            public static Guid WOUND_EDGE
            {
                get
                {
                    return Guid.Parse("0F05A192-E0AE-4457-82D5-AFC6CC2EBA4F");
                }
            }
            public static Guid PATIENT_OCCUPATION
            {
                get
                {
                    return Guid.Parse("DC72FD63-858F-41D9-8FB1-BDA06BDD3CB4");
                }
            }
            public static Guid BATCH_WORKFLOWS
            {
                get { return Guid.Parse("05cb7810-945b-45ba-9abe-afa720703938"); }
            }

            /// <summary>
            /// Returns a new list with all 19 group ids defined in this class, in declaration
            /// order. A group id added to the class is not included unless it is also added to this
            /// list.
            /// </summary>
            public static List<Guid> DefaultLookupValueGroupTypes
            {
                get
                {
                    return new List<Guid>()
                    {
                        CONTACT_DETAIL_TYPE,
                        PERSON_GENDER,
                        PERSON_RACE,
                        PERSON_IDENTIFICATION_TYPE,
                        PERSON_NO_IDENTIFICATION_TYPE,
                        PERSON_NATIONALITY,
                        PERSON_TITLE,
                        ADDRESS_PROVINCE,
                        ADDRESS_CITY,
                        PERSON_MEDIAL_AIDS,
                        HOSPITALS,
                        SALES_TERRITORIES,
                        CHRONIC_ACUTE,
                        WOUND_BED_COLOUR,
                        EXUDATE_LEVEL,
                        PERSON_LANGUAGE,
                        WOUND_EDGE,
                        PATIENT_OCCUPATION,
                        BATCH_WORKFLOWS
                    };
                }
            }
        }

        /// <summary>
        /// Identification type ids, parsed on every read like the lookup group ids.
        /// </summary>
        public static class IdentificationTypes
        {
            public static Guid SAId
            {
                get
                {
                    return Guid.Parse("51BDF1DF-72EC-4CA3-894E-ACE0B68EA90E");
                }
            }

            public static Guid Passport
            {
                get
                {
                    return Guid.Parse("A9816FD6-4E7E-445A-AE2B-A0199FB93A72");
                }
            }

            public static Guid Asylum
            {
                get
                {
                    return Guid.Parse("35EED78B-357A-4993-9175-CF52E3066571");
                }
            }

            public static Guid Pin
            {
                get
                {
                    return Guid.Parse("12065281-E802-4425-B3B0-DADC82CEF458");
                }
            }

            public static Guid NoId
            {
                get
                {
                    return Guid.Parse("7432D16F-314C-4B5F-B154-EDDAF1302CA0");
                }
            }

            public static Guid Barcode
            {
                get
                {
                    return Guid.Parse("9853B9A7-3391-4B2C-9E9C-47838C8FFFCC");
                }
            }
        }

        /// <summary>
        /// The returned string, not the property name, is the key. Some keys use a dot where the
        /// name uses an underscore: dataEndPoint_url returns "dataEndPoint.url" but
        /// dataEndPoint_method returns "dataEndPoint_method". Casing also differs, with
        /// searchEndpoint in one key and searchEndPoint in another, so exact comparisons must use
        /// these values as they are.
        /// </summary>
        public static class ApplicationExtendedSettingTypes
        {
            public static string dataDisplayField { get { return "dataDisplayField"; } }
            public static string dataEndPoint { get { return "dataEndPoint"; } }
            public static string dataEndPoint_method { get { return "dataEndPoint_method"; } }
            public static string dataEndPoint_url { get { return "dataEndPoint.url"; } }
            public static string dataIdField { get { return "dataIdField"; } }
            public static string fieldType { get { return "fieldType"; } }
            public static string parentFieldId { get { return "parentFieldId"; } }
            public static string required { get { return "required"; } }
            public static string searchEndpoint_method { get { return "searchEndpoint.method"; } }
            public static string searchEndPoint_url { get { return "searchEndPoint.url"; } }
            public static string sortOrder { get { return "sortOrder"; } }
            public static string enableNA { get { return "enableNA"; } }

        }

        /// <summary>
        /// Single form group id, parsed once at class initialisation.
        /// </summary>
        public static class PatientAdditionalInfo
        {
            public static Guid AdditionalInfoFormGroupId = Guid.Parse("55324E2D-6676-4BAB-9475-B0EB0D0900CE");
        }

        /// <summary>
        /// Gender ids as static fields, parsed once at class initialisation.
        /// </summary>
        public static class PersonGenders
        {
            public static Guid Male = Guid.Parse("FAFF25F1-D83E-412F-AFAE-AC73AA16CDEA");
            public static Guid Female = Guid.Parse("E3DD99A2-0998-442D-BB7E-39FF46D0083D");
        }


        /// <summary>
        /// Nationality ids as static fields, parsed once at class initialisation.
        /// </summary>
        public static class PersonNationality
        {
            public static Guid SA = Guid.Parse("C106D03A-62C8-4DF9-BC4E-77DCA648AE46");
            public static Guid Foreign = Guid.Parse("BD57F9F1-1B12-46B9-9C19-A122BEF78D8D");
        }
        /// <summary>
        /// A class without an Equals override, so two IEnum instances with the same Value compare
        /// unequal by reference. Compare their Value or use the conversion below; a null IEnum
        /// converts to a null Guid?.
        /// </summary>
        public class IEnum
        {
            public string Display { get; set; }
            public Guid Value { get; set; }

            /// <summary>
            /// Lets an IEnum be compared with a Guid id directly.
            /// </summary>
            public static implicit operator Guid?(IEnum e) => e?.Value;
        }

        /// <summary>
        /// Document category ids, parsed once when the class initialises.
        /// </summary>
        public static class DocumentCategories
        {
            public static Guid SickLetter = Guid.Parse("0F339D7A-B0C6-474F-8AF4-28489317E542");
            public static Guid Prescription = Guid.Parse("DA11A4A0-BE78-4AD7-A0F4-948FB509D06D");
            public static Guid Referral = Guid.Parse("AC19823C-FCB1-443E-A765-EF4C3D6FC762");
            public static Guid Media = Guid.Parse("9C8177E5-6D59-4693-9DA2-A8A22ECA56DE");
            public static Guid RawSignature = Guid.Parse("4D591F7C-2790-4F95-83B4-2487F308243B");
        }

        public static class FixedControlIds
        {
            /// <summary>
            /// Converts each id with Guid.ToString(), which gives lower-case hyphenated text.
            /// ConsultationTypeId "E8B11AF3-95CA-…" therefore appears as "e8b11af3-95ca-…" in this
            /// list, so lookups against it must match lower case. A new list is built on every
            /// read.
            /// </summary>
            public static List<string> AllFixedControlBindingIds
            {
                get
                {
                    return AllFixedControlIds.Select(s => s.ToString()).ToList();
                }
            }
            public static Guid Gender = Guid.Parse("690f21a9-c24e-4840-8645-5e7060e7929b");
            public static Guid Age = Guid.Parse("78324ddc-3e76-4091-bac4-b8dd1eb0b59e");
            public static Guid NationalityControlId = Guid.Parse("5ef9a7cd-aad4-4600-9c8f-80069bb35c60");
            public static Guid IdentificationTypeControlId = Guid.Parse("93438e54-e92f-4432-911c-96afde9fed36");
            public static Guid IdentificationNoControlId = Guid.Parse("6fb4a99b-e511-49a8-ba8c-8602eea0d645");

            public static Guid DobControlId = Guid.Parse("07b3062c-af91-4478-99dd-23492a68a5a6");
            public static Guid NoIdentificationReasonControlId = Guid.Parse("7498D5F2-DDC8-4C40-A076-483D8CA3F2C2");

            public static Guid AreYouOnMedicalAidControlId = Guid.Parse("76c1a0e6-cbf5-41b7-8011-27f6ecd4f76a");
            public static Guid DependantCodeControlId = Guid.Parse("3544a36a-6441-4482-bb13-85f7bac8fbaf");

            /// <summary>
            /// Kept as strings, unlike the Guid ids above, and parsed into Guids only when
            /// AllFixedControlIds is built.
            /// </summary>
            public static string SaveTriggered = "d17fa700-4327-4719-891d-76e0fefa9e39";
            public static string ProjectId = "7b7cf575-aaed-4f6e-b558-2513c7ecd000";
            public static string WorkflowId = "9fcc1815-dcb4-4f34-8bc4-3b037d9ea313";
            public static string IsSpApp = "af47730c-fc8b-4ab8-9615-caef985437c6";
            public static string ConsultationTypeId = "E8B11AF3-95CA-4CB0-84CD-7FCAAD24C430";

            /// <summary>
            /// Static field initialisers run in textual order, so this list must stay below every
            /// field it reads. Moved above them, it would capture Guid.Empty for the Guid fields,
            /// and Guid.Parse(null) on the strings would throw during type initialisation. It holds
            /// 14 ids and is one shared list, so adding to it also changes
            /// AllFixedControlBindingIds.
            /// </summary>
            public static List<Guid> AllFixedControlIds = new List<Guid>() {
            Gender,
            Age,
            NationalityControlId,
            IdentificationTypeControlId,
            IdentificationNoControlId,
            DobControlId,
            NoIdentificationReasonControlId,
            AreYouOnMedicalAidControlId,
            DependantCodeControlId,
            Guid.Parse(SaveTriggered),
            Guid.Parse(ProjectId),
            Guid.Parse(WorkflowId),
            Guid.Parse(IsSpApp),
            Guid.Parse(ConsultationTypeId)};

        }

        /// <summary>
        /// Questionnaire id, parsed once at class initialisation.
        /// </summary>
        public static class Questionnaires
        {
            public static Guid AppSettings = Guid.Parse("931648AC-D763-4C7A-A43B-81BAE87F84EB");
        }

        /// <summary>
        /// Setting ids parsed once at class initialisation; each is an id to look a setting up by,
        /// not the setting's value.
        /// </summary>
        public static class ProjectAppSettings
        {
            public static Guid PatientDisplayName = Guid.Parse("0CB32D8F-E780-4913-93A3-6128C30266E7");
            public static Guid ScanBarcode = Guid.Parse("dfabdacf-e0e3-4d39-bdf7-cfc0d7c5dfe1");
            public static Guid PatientFacilityEnabled = Guid.Parse("b2f9251a-b5bb-4348-9795-086cc86ed654");
            public static Guid NappiCodeDownloadEnabled = Guid.Parse("B349DBEE-67D7-4F9A-92CB-DF28C0203928");
            public static Guid AllowSaveWithoutAllCompulsory = Guid.Parse("C9064D87-94E6-4C0A-AF47-34F7BB2AC883");
            public static Guid HidePaymentOptionsMainMenu = Guid.Parse("0E5C3A67-E5AD-42D0-A9D8-34C52120D4C2");
            public static Guid HideQRCodeHomePage = Guid.Parse("E830CF14-F2DB-4E20-B226-11A36DB4BFFF");
            public static Guid HideQRCodeSPHomePage = Guid.Parse("13CA4C6A-7C9B-4D44-9DDA-3BC079B52E92");
            public static Guid HidePaymentMethods = Guid.Parse("F9E7A3B4-6CBB-4888-AA0E-F054426F8204");
            public static Guid HideTutorial = Guid.Parse("EAB77A2B-883D-443A-B900-E4B6A0018EEE");
            public static Guid HidePrivacyPolicy = Guid.Parse("102C0417-20F5-4E43-9560-51F458528F2F");
            public static Guid HideSettingsHomePage = Guid.Parse("45A2A115-8E73-40C8-A418-9A4E41DEC0F9");
            public static Guid EducationArticlesUrl = Guid.Parse("0F81C5C7-BC85-49B2-9943-AAF23EF6F918");
            public static Guid EducationArticlesTitle = Guid.Parse("168F9B0F-5A27-4EB1-9A12-306C30BB47E9");
            public static Guid EmergencyNumber = Guid.Parse("1E69CB88-C197-4DD9-90BC-DF87E022F2F6");
            public static Guid HidePrivacyPolicyHomePage = Guid.Parse("CC97F102-7C9B-451E-9DB3-2F2662EA9EFF");
            public static Guid HideHistory = Guid.Parse("E255EE67-D09D-42BB-8B19-308B3A3D2EC9");
            
            public static Guid PrimaryBlue = Guid.Parse("C9ADED8B-DBED-452C-AEE0-B46087E26C11");
            public static Guid SecondaryBlue = Guid.Parse("F7382257-8CDA-43C3-91A8-E098DEF8954F");
            public static Guid TertiaryBlue = Guid.Parse("84C22042-9461-4A88-B966-17E17CBEFC1D");
            public static Guid BackgroundColor = Guid.Parse("8D8B351D-7843-4E30-B2CB-2267529D4C08");

            public static Guid PrimaryColor = Guid.Parse("A6CB3D00-A817-438A-BC2D-702BAF0ADC12");
            public static Guid AccentColor = Guid.Parse("CF541585-837C-4808-8643-E06E861FE722");
            public static Guid LabelLinkColor = Guid.Parse("952D0984-CF00-438E-BFE3-E8F28C8BB4E3");
            public static Guid GroupHeaderColor = Guid.Parse("F09CB12A-5595-4204-860F-C41A1320D65D");
            public static Guid SubGroupColor = Guid.Parse("4542E361-B6A5-4647-932E-6202AE91CBF7");

            public static Guid IconUrl = Guid.Parse("DB55FB9A-0381-49CC-92B6-FA30CB8EBBD9");
            public static Guid PrivacyPolicyUrl = Guid.Parse("612E1883-3BF6-4500-8538-5539451FDAFC");
            public static Guid TermsOfUseUrl = Guid.Parse("DDE88273-E656-403B-B1AC-5DAB80C49754");
            public static Guid ScanQRCode = Guid.Parse("370AE888-ED04-4808-B29B-A857F3A502D5");

            public static Guid ClearDataOlderThanDays = Guid.Parse("8490e8dd-38cc-4cf5-9d30-eb594a1f4c4c");
            public static Guid ClearCompletedDataOlderThanDays = Guid.Parse("B8821D28-ED98-4230-8131-3897ED416DFE");

            public static Guid CreateModalityPatientTT = Guid.Parse("dab17202-4da6-4598-8d47-3070f409b7a3");
            public static Guid CreateModalityPatientNDOH = Guid.Parse("26a44c60-b571-4356-b78a-6e070f13d985");
            public static Guid DisableNAtickbox = Guid.Parse("68C7BEBA-6AF5-40FC-83C8-65F7F1AA231E");

            public static Guid UseLocalModalityApi = Guid.Parse("4BE70467-5CBB-4647-B7EB-5EE0A5D37649");

            public static Guid CreateModalityPatientELNOVAN = Guid.Parse("d929afde-3c62-49e9-9c3c-351018d42f24");



        }

        /// <summary>
        /// Built with new Guid(string), which gives the same value as Guid.Parse for these
        /// literals.
        /// </summary>
        public static class BELVERELSettings
        {
            public static Guid EnrollQuestionnaireGroupId = new Guid("9C686766-6485-4AF9-8D44-4376BB7C5DC8");
            public static Guid EnrollmentDateControlId = new Guid("0E64B482-5A56-482B-8B0A-A2AEE68F259F");
            public static Guid ProductInfusionGroupId = new Guid("04b3a581-71f4-4fac-b914-12b532a09594");
            public static Guid ProductInsusionDateControlId = new Guid("9a296ea5-637b-49d0-9b9c-879ba8a72d13");
        }
        /// <summary>
        /// Consultation WorkFlowId values while a consultation is captured.
        /// </summary>
        public enum WorkFlowStatuses
        {
            /// <summary>
            /// Explicit values 30 to 33, so casting a stored int gives the matching member; 0 or
            /// any other number casts to an unnamed value rather than failing.
            /// </summary>
            Draft = 30,
            Submitted = 31,
            AllocatedToDoctor = 32,
            DeadTransaction = 33
        }

        /// <summary>
        /// Session workflow ids, parsed once at class initialisation.
        /// </summary>
        public static class BatchWorkflows
        {
            public static Guid EndSession = Guid.Parse("0EACE62D-F97D-47A1-A19B-E6B918E80A61");
            public static Guid CompleteSession = Guid.Parse("41C7ADA5-3387-41A6-8DC7-AE612F19CDC8");
            public static Guid NewSession = Guid.Parse("65ef0e54-d282-4444-a6da-683fe4c453a9");
            public static Guid ActivateSession = Guid.Parse("329f679a-37bf-4a2d-859a-b37a0dc3a1ae");
        }
    }
}
