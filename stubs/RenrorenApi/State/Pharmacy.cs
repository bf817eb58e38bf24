// Stand-in for the retailer's REST API: script-management patients, scripts and requests.
using System;
using System.Collections.Generic;

namespace RenrorenApi.State
{
    /// <summary>
    /// Plain settable records for patients, their medical aid, doctors, scripts with their lines,
    /// medicine requests and medical-aid updates. A patient counts as a dependant whenever
    /// LinkedMarconiId is non-empty. Write-only setters such as ServiceDaysAgo and NextRepeatInDays
    /// set dates relative to today. A script line's NextRepeatDate stays null until one is set.
    /// </summary>
    public class Patient
    {
        public string MarconiId { get; set; }

        public string UserEmail { get; set; }

        /// <summary>Marconi id of the main patient, for a dependant.</summary>
        public string LinkedMarconiId { get; set; }

        public string Relationship { get; set; }

        public string Title { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>"M" or "F".</summary>
        public string Gender { get; set; }

        public string IdNumber { get; set; }

        /// <summary>yyyy-MM-dd</summary>
        public string DateOfBirth { get; set; }

        public string ContactNumber { get; set; }

        public Address Address { get; set; } = new Address();

        /// <summary>Store ids, the current one last.</summary>
        public List<string> PreferredPharmacies { get; set; } = new List<string>();

        public MedicalAid MedicalAid { get; set; }

        public string ClubCardId { get; set; }

        public bool MyMedicinePatient { get; set; }

        public bool AcceptGeneric { get; set; }

        public bool Validated { get; set; }

        public bool IsDependant => !string.IsNullOrEmpty(LinkedMarconiId);
    }

    public class MedicalAid
    {
        public string Name { get; set; }

        public string Code { get; set; }

        public string Number { get; set; }

        public int? DependantCode { get; set; }
    }

    public class Doctor
    {
        public string Name { get; set; }

        public string ContactNumber { get; set; }

        public string PracticeNumber { get; set; }
    }

    public class Script
    {
        public long ScriptNo { get; set; }

        public string MarconiId { get; set; }

        public bool Active { get; set; }

        public string ScriptType { get; set; }

        public string StoreId { get; set; }

        public DateTime ServiceDate { get; set; }

        public int ServiceDaysAgo { set => ServiceDate = DateTime.Today.AddDays(-value); }

        public Doctor Doctor { get; set; }

        public MedicalAid MedicalAid { get; set; }

        public List<ScriptLine> Lines { get; set; } = new List<ScriptLine>();
    }

    public class ScriptLine
    {
        public long ItemId { get; set; }

        public string Name { get; set; }

        public int RepeatTotal { get; set; }

        public int RepeatNumber { get; set; }

        public DateTime? NextRepeatDate { get; set; }

        public int NextRepeatInDays { set => NextRepeatDate = DateTime.Today.AddDays(value); }

        /// <summary>"Y" when on the repeat prescription service.</summary>
        public string RpsFlag { get; set; } = "N";

        public bool BlockRepeatScript { get; set; }
    }

    /// <summary>
    /// A request for medicine: a new script (photos) or a repeat of script lines.
    /// </summary>
    public class ScriptRequest
    {
        public int RequestForMedicineId { get; set; }

        /// <summary>"Script" or "Repeat".</summary>
        public string Kind { get; set; }

        public string UserEmail { get; set; }

        public string MarconiId { get; set; }

        public string OrderNo { get; set; }

        public string StoreId { get; set; }

        public int ImageCount { get; set; }

        public MedicalAid MedicalAid { get; set; }

        public string Comments { get; set; }

        public long ScriptNo { get; set; }

        public List<long> ItemIds { get; set; } = new List<long>();

        public DateTime Created { get; set; } = DateTime.Now;
    }

    public class MedicalAidUpdate
    {
        public string MarconiId { get; set; }

        public string HybrisId { get; set; }

        public MedicalAid OldMedicalAid { get; set; }

        public MedicalAid NewMedicalAid { get; set; }

        public int CardImageCount { get; set; }

        public DateTime Created { get; set; } = DateTime.Now;
    }
}
