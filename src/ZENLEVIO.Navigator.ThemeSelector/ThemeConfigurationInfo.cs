/*
 * Turns four command-line arguments of the form /Key=Value into the theme folder, application
 * folder, target theme file name and application name that the selector form uses. Each argument's
 * prefix is checked first, and Parse runs only if all of them pass. Parse requires exactly four
 * arguments and assigns each value by its key.
 */
using System;

namespace ZENLEVIO.Navigator.ThemeSelector
{
    /*
     /ThemeFolder= /AppFolder= /TargetThemeFilename= /ApplicationName=
     */


    public class ThemeConfigurationInfo
    {

        #region ctr

        public ThemeConfigurationInfo(string[] Args)
        {
            // If any prefix is unknown, Parse is skipped and all four properties stay null without
            // an exception. An empty array passes this check and then fails in Parse.
            if (ParameterAreValid(Args))
            {
                Parse(Args);
            }
        }

        #endregion

        #region Validation

        private bool ParameterAreValid(string[] Args)
        {
            foreach (string arg in Args)
            {
                // Only the prefix is checked, so an empty value such as "/ThemeFolder=" passes.
                if (!arg.StartsWith("/ThemeFolder=") &&
                    !arg.StartsWith("/AppFolder=") &&
                    !arg.StartsWith("/TargetThemeFilename=")
                    && !arg.StartsWith("/ApplicationName="))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
        #region Helper

        void Parse(string[] Args){
            // This counts arguments, not distinct keys: four /AppFolder= arguments pass, the last
            // one wins, and the other properties stay null.
            if (Args.Length != 4)
            {
                throw new NotSupportedException("We need 4 parameter");
            }



            foreach (string arg in Args)
            {
                string[] splitArg = arg.Split(new char[] { '=' });

                // Splitting on every '=' means a value that contains '=' gives three or more parts
                // and throws, e.g. "/AppFolder=C:\a=b".
                if(splitArg.Length !=2)
                {
                    throw new NotSupportedException("Argument not correct");
                }

                switch (splitArg[0]){
                    case "/ThemeFolder":
                        ThemeFolder = splitArg[1];
                        break;
                    case "/AppFolder":
                        ApplicationFolder = splitArg[1];
                        break;
                    case "/TargetThemeFilename":
                        ThemeFilenameToOverride = splitArg[1];
                        break;
                    case "/ApplicationName":
                        ApplicationName = splitArg[1];
                        break;
                }


            }
        }
        #endregion
        public String ApplicationFolder
        {
            get;
            set;
        }
        public String ApplicationName
        {
            get;
            set;
        }
        public String ThemeFilenameToOverride
        {
            get;
            set;
        }
        public String ThemeFolder
        {
            get;
            set;
        }
    }
}
