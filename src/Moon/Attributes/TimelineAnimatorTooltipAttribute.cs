/*
 * Attribute that holds one tooltip string, set through its constructor and readable through
 * Toolip, which has only a private setter.
 */
using System;

namespace Moon.Attributes
{
    public class TimelineAnimatorTooltipAttribute : Attribute
    {
        private string m_toolip;

        public string Toolip
        {
            get => m_toolip;
            private set => m_toolip = value;
        }

        public TimelineAnimatorTooltipAttribute(string toolip)
        {
            Toolip = toolip;
        }
    }
}
