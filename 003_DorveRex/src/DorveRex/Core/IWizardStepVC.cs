/*
 * A wizard step. It is initialized from a parameter dictionary, raises Next or Previous with a
 * dictionary, or raises Cancel, and is notified through OnNextStepProcessed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorveRex.Core
{
    public interface IWizardStepVC
    {
        event Action<Dictionary<string, object>> Next;
        event Action<Dictionary<string, object>> Previous;
        event Action Cancel;
        Task Initialize(Dictionary<string, object> parameters);
        void OnNextStepProcessed();
    }
}
