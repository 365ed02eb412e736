/*
 * Two string events, DisableAI and EnableAI, raised by their On methods; copying the delegate to a
 * local keeps the null check and the call on the same subscriber list.
 */
using System;

namespace CritterCatch.AI
{
    public class AIEvents
    {
        public void OnDisableAI(String obj)
        {
            Action<string> tmp = DisableAI;

            if (tmp != null)
            {
                tmp(obj);
            }
        }

        public event Action<string> DisableAI;

        public void OnEnableAI(String obj)
        {
            Action<string> tmp = EnableAI;

            if (tmp != null)
            {
                tmp(obj);
            }
        }

        public event Action<string> EnableAI;
    }
}
