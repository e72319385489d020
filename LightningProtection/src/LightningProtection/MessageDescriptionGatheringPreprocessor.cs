using Autodesk.Revit.DB;

namespace LightningProtection
{
    /// <summary>
    /// Gathers the descriptions of the failure messages a transaction meets and lets the
    /// transaction go on.
    /// </summary>
    public class MessageDescriptionGatheringPreprocessor : IFailuresPreprocessor
    {
        public List<string> Descriptions { get; } = new List<string>();

        public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
        {
            foreach (FailureMessageAccessor message in failuresAccessor.GetFailureMessages())
                Descriptions.Add(message.GetDescriptionText());
            return FailureProcessingResult.Continue;
        }
    }
}
