/*
 * Requires implementers to expose a settable Action that takes a RegistrationSentResult.
 */
using System;

namespace Field.Utilities
{
    public interface IComposePage
    {
        Action<RegistrationSentResult> RegistrationSentCallback { get; set; }

    }
}
