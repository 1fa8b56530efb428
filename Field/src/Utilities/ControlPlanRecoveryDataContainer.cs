/*
 * Holds what the control plan recovery XML stores: the plan with its photo entries and the
 * non-PhotoFile documents.
 */
namespace Field.Utilities
{
    using System.Collections.Generic;
    using Common.Models;
    using Field.Service;

    public class ControlPlanRecoveryDataContainer
    {
        public APP_PostControlPlanRegistration PostControlPlan { get; set; }

        public List<DocumentFile> ExistingPhotos { get; set; } = new List<DocumentFile>();
    }
}
