using System;

namespace CFDSIntakeLib
{
    /// <summary>
    /// Content Intake > Configure. The Content Intake settings are template settings, so this is
    /// the Template Editor under the name the menu uses.
    /// </summary>
    public class cfdsIntakeConfig : DAVupDoc.frmTemplate
    {
        public cfdsIntakeConfig()
        {
        }
    }
}
