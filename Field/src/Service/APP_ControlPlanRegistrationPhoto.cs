/*
 * One photo on a control plan registration, with its Guid and the Thumbnail and Url strings.
 */
using System;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ControlPlanRegistrationPhoto
    {
        public string Guid { get; set; }
        public string Thumbnail { get; set; }
        public string Url { get; set; }
        public APP_ControlPlanRegistrationPhoto()
        {
        }
    }
}
