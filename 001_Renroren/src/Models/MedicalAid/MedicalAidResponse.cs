namespace Renroren.Models.MedicalAid
{
    /// <summary>
    /// Answer of the medical-aid call; the callers do not read it.
    /// </summary>
    public class MedicalAidResponse
    {
    }
}
