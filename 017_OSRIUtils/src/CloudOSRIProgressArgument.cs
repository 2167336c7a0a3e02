namespace OSRIUtils
{
    /// <summary>
    /// Carries one progress report: the section, the step within it, and a value for that step.
    /// Section and step are fixed once built; only the value can change afterwards.
    /// </summary>
    public class CloudOSRIProgressArgument
    {
        /// <summary>
        /// Used to identify the current section of progress.
        /// </summary>
        public CloudOSRIMsgTag ProgressSection { get; private set; }
        /// <summary>
        /// Used to identify which step in the current section of progress being reported.
        /// </summary>
        public CloudOSRIStepNames ProgressSetpName { get; private set; }
        /// <summary>
        /// The Value of current step in the section. (Used only with the current step for 
        /// example, copy image will use this to update the percent complete for copy imae with it's specific task count know to that section."
        /// </summary>
        public double ProgressValue { get; set; }
        /// <summary>
        /// Used to identify the current section of progress.
        /// </summary>
        /// <param name="progressSection">The overall section of progress seemnt being reported. i.e Copy Wim, PopulatePC, etc</param>
        /// <param name="progressStep">The step name reported as part of the section report</param>
        /// <param name="progressValue">(Used only with the current step for
        /// example, copy image will use this to update the percent complete for copy
        /// image with it's specific task count know to that section.</param>
        public CloudOSRIProgressArgument(CloudOSRIMsgTag progressSection, CloudOSRIStepNames progressStep, double progressValue = 0)
        {
            ProgressSection = progressSection;
            ProgressSetpName = progressStep;
            // The value defaults to 0 when a step is reported without one.
            ProgressValue = progressValue;
        }
    }
}
