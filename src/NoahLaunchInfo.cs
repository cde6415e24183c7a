/*
 * Extracts launch details from the command line. Only arguments starting with -NoahModuleAPI,
 * ignoring case, are examined, and a later such argument overrides the action or module id of an
 * earlier one.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Noah
{
    internal class NoahLaunchInfo
    {
        readonly int? m_moduleId;
        readonly int m_actionId;
        readonly bool m_print;
        readonly bool m_startedByNoah;
        readonly Regex m_actionRegex = new Regex(@"action\=(\d+)", RegexOptions.IgnoreCase);
        readonly Regex m_moduleRegex = new Regex(@"module\=(\d+)", RegexOptions.IgnoreCase);

        public NoahLaunchInfo(string[] args)
        {
            foreach (var arg in args.Where(arg => arg.StartsWith("-NoahModuleAPI", true, System.Globalization.CultureInfo.InvariantCulture)))
            {
                m_startedByNoah = true;

                if (m_actionRegex.IsMatch(arg))
                {
                    var match = m_actionRegex.Match(arg);
                    // Without an action= part, ActionId stays 0. "-NoahModuleAPI action=42" gives
                    // 42, and a digit run too large for an int throws OverflowException.
                    m_actionId = XmlConvert.ToInt32(match.Groups[1].Captures[0].Value);
                }
                if (m_moduleRegex.IsMatch(arg))
                {
                    m_moduleId = XmlConvert.ToInt32(m_moduleRegex.Match(arg).Groups[1].Captures[0].Value);
                }

                // Unlike the id patterns, this match is case-sensitive.
                if (arg.Contains(@"Print=True"))
                {
                    m_print = true;
                }
            }
        }

        public bool StartedByNoah => m_startedByNoah;

        public int? ModuleId => m_moduleId;

        public int ActionId => m_actionId;

        public bool Print => m_print;
    }
}
