// Stand-in for the retailer's REST API: script management (users/current/patient...). Each user has a main patient record
// and child dependants, medical aid, scripts with repeat lines, and requests for medicine (new scripts and repeats).
// Patient details answer code "10" before registration, "0" after; new patients are not validated until a pharmacist
// validates them (test hook ApiState.ValidatePatient). Register/update answers "Success" or "Failure"; scripts and repeats
// answer "Success" with a request-for-medicine id, or "Failure" with the error; RPS answers "0". A new script carries
// its medical aid in the patient details (patient.patientDetails.medicalAid), a repeat in the script (script.medicalAid).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using RenrorenApi.State;

namespace RenrorenApi.Endpoints
{
    public static class PharmacyEndpoints
    {
        private const string Patient = "/rest/v2/renroren/users/current/patient";

        public static void Map(WebApplication app)
        {
            app.MapGet(Patient, (HttpContext c, ApiState s) => Auth.ForUser(c, s, Details));
            app.MapPost(Patient, (HttpContext c, ApiState s) => Auth.ForUser(c, s, RegisterPatient));
            app.MapPost(Patient + "/update", (HttpContext c, ApiState s) => Auth.ForUser(c, s, UpdatePatient));
            app.MapPost(Patient + "/dependants", (HttpContext c, ApiState s) => Auth.ForUser(c, s, RegisterDependant));
            app.MapPost(Patient + "/dependants/update", (HttpContext c, ApiState s) => Auth.ForUser(c, s, UpdateDependant));
            app.MapPost(Patient + "/medicalaid", (HttpContext c, ApiState s) => Auth.ForUser(c, s, SubmitMedicalAid));
            app.MapGet(Patient + "/scripts", (HttpContext c, ApiState s) => Auth.ForUser(c, s, ScriptHistory));
            app.MapPost(Patient + "/scripts", (HttpContext c, ApiState s) => Auth.ForUser(c, s, SubmitScript));
            app.MapPost(Patient + "/scripts/repeats", (HttpContext c, ApiState s) => Auth.ForUser(c, s, RequestRepeat));
            app.MapPost(Patient + "/scripts/rps", (HttpContext c, ApiState s) => Auth.ForUser(c, s, Rps));
        }

        // ---- patient records ----

        private static object Details(ApiState state, User user, JObject body)
        {
            var main = state.MainPatient(user);
            if (main == null)
            {
                return new { result = new { code = "10", message = "The user is not registered for script management." } };
            }

            return new
            {
                result = new { code = "0", message = "Success" },
                patient = PatientObject(main),
                dependants = Dependants(state, main).Select(PatientObject)
            };
        }

        private static IEnumerable<Patient> Dependants(ApiState state, Patient main)
        {
            return state.Patients.Where(p => p.LinkedMarconiId == main.MarconiId);
        }

        private static object PatientObject(Patient patient)
        {
            return new
            {
                result = new { code = "0", message = "Success" },
                patientDetails = new
                {
                    contactNumber = patient.ContactNumber,
                    dateOfBirth = patient.DateOfBirth,
                    firstName = patient.FirstName,
                    gender = patient.Gender,
                    idNumber = patient.IdNumber,
                    lastName = patient.LastName,
                    myMedicinePatient = patient.MyMedicinePatient,
                    physicalAddress = Address(patient.Address),
                    preferredPharmacy = string.Join(",", patient.PreferredPharmacies),
                    relationship = patient.Relationship,
                    title = patient.Title,
                    medicalAid = MedicalAid(patient.MedicalAid),
                    clubCardId = patient.ClubCardId
                },
                patientIdentifier = new { marconiId = patient.MarconiId },
                validated = patient.Validated
            };
        }

        private static object Address(Address address)
        {
            return address == null ? null : new { line1 = address.Line1, line2 = address.Line2, suburb = address.Suburb, postalCode = address.PostalCode };
        }

        private static object MedicalAid(MedicalAid aid)
        {
            return aid == null ? null : new { name = aid.Name, code = aid.Code, number = aid.Number, dependantCode = aid.DependantCode };
        }

        private static MedicalAid ReadMedicalAid(JToken token)
        {
            if (token == null || token.Type != JTokenType.Object || string.IsNullOrWhiteSpace(token.Str("name")))
            {
                return null;
            }

            return new MedicalAid
            {
                Name = token.Str("name"),
                Code = token.Str("code") ?? token.Str("name").ToUpperInvariant().Replace(" ", string.Empty),
                Number = token.Str("number"),
                DependantCode = int.TryParse(token.Str("dependantCode"), out var code) ? code : (int?)null
            };
        }

        private static Address ReadAddress(JToken token)
        {
            return token == null || token.Type != JTokenType.Object
                ? null
                : new Address { Line1 = token.Str("line1"), Line2 = token.Str("line2"), Suburb = token.Str("suburb"), PostalCode = token.Str("postalCode") };
        }

        /// <summary>
        /// Copies the fields of a register/update body onto the record; false when a required field or the pharmacy is wrong.
        /// </summary>
        private static bool Apply(ApiState state, Patient patient, JObject body, bool isNew)
        {
            var firstName = body.Str("firstName") ?? patient.FirstName;
            var lastName = body.Str("lastName") ?? patient.LastName;
            var pharmacyId = body.Str("preferredPharmacy");

            if (string.IsNullOrWhiteSpace(firstName) || string.IsNullOrWhiteSpace(lastName))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(pharmacyId) && state.FindStore(pharmacyId)?.Pharmacy != true)
            {
                return false;
            }

            if (isNew && string.IsNullOrEmpty(pharmacyId))
            {
                return false;
            }

            patient.Title = body.Str("title") ?? patient.Title;
            patient.FirstName = firstName.Trim();
            patient.LastName = lastName.Trim();
            patient.ContactNumber = body.Str("contactNumber") ?? patient.ContactNumber;
            patient.DateOfBirth = body.Str("dateOfBirth") ?? patient.DateOfBirth;
            patient.Gender = body.Str("gender") ?? patient.Gender;
            patient.IdNumber = body["idNumber"] != null ? body.Str("idNumber") : patient.IdNumber;
            patient.MyMedicinePatient = body["myMedicinePatient"] != null ? body.Bool("myMedicinePatient") : patient.MyMedicinePatient;
            patient.AcceptGeneric = body["acceptGeneric"] != null ? body.Bool("acceptGeneric") : patient.AcceptGeneric;
            patient.Address = ReadAddress(body["physicalAddress"]) ?? patient.Address;
            patient.MedicalAid = body["medicalAid"] != null ? ReadMedicalAid(body["medicalAid"]) : patient.MedicalAid;
            patient.ClubCardId = body.Str("clubCardId") ?? patient.ClubCardId;

            if (!string.IsNullOrEmpty(pharmacyId))
            {
                patient.PreferredPharmacies.Remove(pharmacyId);
                patient.PreferredPharmacies.Add(pharmacyId);
            }

            return true;
        }

        private static object RegisterPatient(ApiState state, User user, JObject body)
        {
            var main = state.MainPatient(user);
            var isNew = main == null;
            var patient = main ?? new Patient { MarconiId = NewMarconiId(state), UserEmail = user.Email, Relationship = "Self" };

            if (!Apply(state, patient, body, isNew))
            {
                return new { code = "Failure" };
            }

            if (isNew)
            {
                state.Patients.Add(patient);
            }

            return new { code = "Success", marconiId = patient.MarconiId };
        }

        private static object UpdatePatient(ApiState state, User user, JObject body)
        {
            var main = state.MainPatient(user);
            if (main == null || !Apply(state, main, body, false))
            {
                return new { code = "Failure" };
            }

            return new { code = "Success", marconiId = main.MarconiId };
        }

        private static object RegisterDependant(ApiState state, User user, JObject body)
        {
            var main = state.MainPatient(user);
            if (main == null)
            {
                return new { code = "Failure" };
            }

            var dependant = new Patient
            {
                MarconiId = NewMarconiId(state),
                UserEmail = user.Email,
                LinkedMarconiId = main.MarconiId,
                Relationship = body.Str("relationship") ?? "Child"
            };

            if (!Apply(state, dependant, body, false))
            {
                return new { code = "Failure" };
            }

            if (dependant.PreferredPharmacies.Count == 0)
            {
                dependant.PreferredPharmacies.AddRange(main.PreferredPharmacies);
            }

            state.Patients.Add(dependant);

            return new { code = "Success", marconiId = dependant.MarconiId };
        }

        private static object UpdateDependant(ApiState state, User user, JObject body)
        {
            var main = state.MainPatient(user);
            var dependant = state.FindPatient(body.Str("patientIdentifier.marconiId"));
            if (main == null || dependant == null || dependant.LinkedMarconiId != main.MarconiId
                || !(body["patientDetails"] is JObject details) || !Apply(state, dependant, details, false))
            {
                return new { code = "Failure" };
            }

            return new { code = "Success", marconiId = dependant.MarconiId };
        }

        private static string NewMarconiId(ApiState state)
        {
            return (500000 + state.NextInt()).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The patient (the user's main record or one of its dependants) a body names, or the main record.
        /// </summary>
        private static Patient Target(ApiState state, User user, string marconiId)
        {
            var main = state.MainPatient(user);
            if (main == null)
            {
                return null;
            }

            var patient = state.FindPatient(marconiId);
            return patient == null ? main : patient == main || patient.LinkedMarconiId == main.MarconiId ? patient : null;
        }

        private static object SubmitMedicalAid(ApiState state, User user, JObject body)
        {
            var patient = Target(state, user, body.Str("patientIdentifier.marconiId"));
            var newAid = ReadMedicalAid(body["medicalAidEmail"]?["newMedicalAid"]);
            if (patient == null || newAid == null || string.IsNullOrWhiteSpace(newAid.Number))
            {
                return new { code = "Failure" };
            }

            var images = body["medicalAidEmail"]?["scriptImage"] as JArray;
            state.MedicalAidUpdates.Add(new MedicalAidUpdate
            {
                MarconiId = patient.MarconiId,
                HybrisId = body.Str("patientIdentifier.hybrisId"),
                OldMedicalAid = ReadMedicalAid(body["medicalAidEmail"]?["oldMedicalAid"]),
                NewMedicalAid = newAid,
                CardImageCount = images?.Count(i => !string.IsNullOrEmpty(i.ToString())) ?? 0
            });
            patient.MedicalAid = newAid;

            return new { code = "Success" };
        }

        // ---- scripts ----

        private static object ScriptHistory(ApiState state, User user, JObject body)
        {
            var main = state.MainPatient(user);
            if (main == null)
            {
                return new { patient = (object)null, dependants = new object[0] };
            }

            return new
            {
                patient = PatientRoot(state, main),
                dependants = Dependants(state, main).Select(d => PatientRoot(state, d))
            };
        }

        private static object PatientRoot(ApiState state, Patient patient)
        {
            var scripts = state.Scripts.Where(s => s.MarconiId == patient.MarconiId).OrderByDescending(s => s.ServiceDate).ToList();

            return new
            {
                patient = new
                {
                    patientDetails = new
                    {
                        contactNumber = patient.ContactNumber,
                        dateOfBirth = patient.DateOfBirth,
                        firstName = patient.FirstName,
                        gender = patient.Gender,
                        idNumber = patient.IdNumber,
                        lastName = patient.LastName,
                        myMedicinePatient = patient.MyMedicinePatient,
                        physicalAddress = Address(patient.Address),
                        preferredPharmacy = patient.PreferredPharmacies.LastOrDefault(),
                        relationship = patient.Relationship,
                        title = patient.Title,
                        acceptGeneric = patient.AcceptGeneric,
                        clubCardId = patient.ClubCardId,
                        medicalAid = MedicalAid(patient.MedicalAid),
                        linkedMarconiId = patient.LinkedMarconiId
                    },
                    patientIdentifier = new { marconiId = patient.MarconiId },
                    validated = patient.Validated
                },
                scriptCurrent = scripts.Where(s => s.Active).Select(ScriptDetail),
                scriptHistory = scripts.Where(s => !s.Active).Select(ScriptDetail)
            };
        }

        private static object ScriptDetail(Script script)
        {
            return new
            {
                prescriptionDetails = new
                {
                    doctorDetails = new { contactNumber = script.Doctor?.ContactNumber, name = script.Doctor?.Name, practiceNumber = script.Doctor?.PracticeNumber },
                    scriptNo = script.ScriptNo,
                    scriptType = script.ScriptType
                },
                scriptLines = script.Lines.Select(l => new
                {
                    itemId = l.ItemId,
                    name = l.Name,
                    repeatTotal = l.RepeatTotal,
                    repeatNumber = l.RepeatNumber,
                    nextRepeatDate = l.NextRepeatDate == null ? null : Http.DateTimeText(l.NextRepeatDate.Value),
                    rpsFlag = l.RpsFlag,
                    blockRepeatScript = l.BlockRepeatScript,
                    dispense = false
                }),
                pharmacy = new { ramsNumber = "RAMS" + script.StoreId, storeId = script.StoreId },
                medicalAid = MedicalAid(script.MedicalAid),
                serviceDate = Http.DateTimeText(script.ServiceDate)
            };
        }

        private static object ScriptFailure(string message, string medicineName = null)
        {
            return new { code = "Failure", medicineName, errors = new[] { new { message } } };
        }

        private static object SubmitScript(ApiState state, User user, JObject body)
        {
            var patient = Target(state, user, body.Str("patient.patientIdentifier.marconiId"));
            if (patient == null)
            {
                return ScriptFailure("The patient is not registered for script management.");
            }

            var storeId = body.Str("script.pharmacy.storeId");
            if (state.FindStore(storeId)?.Pharmacy != true)
            {
                return ScriptFailure("Please choose a pharmacy to collect from.");
            }

            var images = (body["script"]?["scriptImage"] as JArray)?.Count(i => !string.IsNullOrEmpty(i.ToString())) ?? 0;
            if (images == 0)
            {
                return ScriptFailure("Please add a photo of the script.");
            }

            var request = new ScriptRequest
            {
                RequestForMedicineId = state.NextInt(),
                Kind = "Script",
                UserEmail = user.Email,
                MarconiId = patient.MarconiId,
                OrderNo = body.Str("script.orderNo"),
                StoreId = storeId,
                ImageCount = images,
                MedicalAid = ReadMedicalAid(body["patient"]?["patientDetails"]?["medicalAid"]),
                Comments = body.Str("script.additionalComments")
            };
            state.ScriptRequests.Add(request);

            return new
            {
                code = "Success",
                requestForMedicineId = request.RequestForMedicineId,
                marconiId = long.Parse(patient.MarconiId, CultureInfo.InvariantCulture)
            };
        }

        private static object RequestRepeat(ApiState state, User user, JObject body)
        {
            var patient = Target(state, user, body.Str("patient.patientIdentifier.marconiId"));
            long.TryParse(body.Str("script.prescriptionDetails.scriptNo"), out var scriptNo);
            var script = patient == null ? null : state.Scripts.FirstOrDefault(s => s.MarconiId == patient.MarconiId && s.ScriptNo == scriptNo && s.Active);
            if (script == null)
            {
                return ScriptFailure("The script could not be found.");
            }

            var storeId = body.Str("script.pharmacy.storeId");
            if (state.FindStore(storeId)?.Pharmacy != true)
            {
                return ScriptFailure("Please choose a pharmacy to collect from.");
            }

            var requested = (body["script"]?["scriptLines"] as JArray ?? new JArray())
                .Where(l => l.Bool("dispense"))
                .ToList();
            var lines = requested
                .Select(l => (Request: l, Line: script.Lines.FirstOrDefault(x => x.ItemId.ToString(CultureInfo.InvariantCulture) == l.Str("itemId"))))
                .ToList();

            if (lines.Count == 0 || lines.Any(l => l.Line == null))
            {
                return ScriptFailure("No repeat was asked for.");
            }

            var refused = lines.FirstOrDefault(l => l.Line.BlockRepeatScript || l.Line.RepeatNumber >= l.Line.RepeatTotal);
            if (refused.Line != null)
            {
                return ScriptFailure("There are no repeats left on this script.", refused.Line.Name);
            }

            foreach (var (request, line) in lines)
            {
                line.RepeatNumber++;
                line.NextRepeatDate = DateTime.Today.AddDays(30);
                if (!string.IsNullOrEmpty(request.Str("rpsFlag")))
                {
                    line.RpsFlag = request.Str("rpsFlag");
                }
            }

            var repeat = new ScriptRequest
            {
                RequestForMedicineId = state.NextInt(),
                Kind = "Repeat",
                UserEmail = user.Email,
                MarconiId = patient.MarconiId,
                OrderNo = body.Str("script.orderNo"),
                StoreId = storeId,
                MedicalAid = ReadMedicalAid(body["script"]?["medicalAid"]),
                Comments = body.Str("script.additionalComments"),
                ScriptNo = script.ScriptNo,
                ItemIds = lines.Select(l => l.Line.ItemId).ToList()
            };
            state.ScriptRequests.Add(repeat);

            return new
            {
                code = "Success",
                requestForMedicineId = repeat.RequestForMedicineId,
                marconiId = long.Parse(patient.MarconiId, CultureInfo.InvariantCulture),
                medicineName = string.Join(", ", lines.Select(l => l.Line.Name))
            };
        }

        private static object Rps(ApiState state, User user, JObject body)
        {
            var patient = Target(state, user, body.Str("patientIdentifier.marconiId") ?? body.Str("patientDetails.marconiId"));
            long.TryParse(body.Str("scriptCurrent.prescriptionDetails.scriptNo"), out var scriptNo);
            var script = patient == null ? null : state.Scripts.FirstOrDefault(s => s.MarconiId == patient.MarconiId && s.ScriptNo == scriptNo);
            var itemIds = (body["scriptCurrent"]?["scriptLines"] as JArray ?? new JArray()).Select(l => l.Str("itemId")).ToList();
            var lines = script?.Lines.Where(l => itemIds.Contains(l.ItemId.ToString(CultureInfo.InvariantCulture))).ToList();

            if (lines == null || lines.Count == 0)
            {
                return new { code = "404", message = "The script line could not be found." };
            }

            lines.ForEach(l => l.RpsFlag = "Y");

            return new { code = "0", message = "Added to the repeat prescription service." };
        }
    }
}
