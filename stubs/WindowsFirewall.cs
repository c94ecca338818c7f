// Stand-in for the Windows Firewall (COM classes HNetCfg.FwPolicy2 and HNetCfg.FWRule), compiled only into builds off Windows.
// The rules are kept in firewall-rules.txt in the current directory, one rule a line, its eight fields tab-separated.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using NetFwTypeLib;

namespace SecurityManager
{
    public static class Type
    {
        public static System.Type GetTypeFromProgID(string progID)
        {
            // Only these two ProgIDs resolve, to the local classes, and any other gives null,
            // whereas System.Type.GetTypeFromProgID resolves every ProgID registered on the
            // machine. Because this class sits in the SecurityManager namespace, code there that
            // names Type gets it instead of System.Type.
            switch (progID)
            {
                case "HNetCfg.FwPolicy2":
                    return typeof(FirewallPolicy);
                case "HNetCfg.FWRule":
                    return typeof(FirewallRule);
                default:
                    return null;
            }
        }
    }

    public class FirewallPolicy : INetFwPolicy2
    {
        public INetFwRules Rules
        {
            get { return new FirewallRules(); }
        }
    }

    public class FirewallRule : INetFwRule
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Protocol { get; set; }
        public string LocalPorts { get; set; }
        public NET_FW_RULE_DIRECTION_ Direction { get; set; }
        public bool Enabled { get; set; }
        public int Profiles { get; set; }
        public NET_FW_ACTION_ Action { get; set; }
    }

    public class FirewallRules : INetFwRules
    {
        private const string FileName = "firewall-rules.txt";

        public void Add(INetFwRule rule)
        {
            File.AppendAllText(FileName, string.Join("\t", rule.Name, rule.Description, rule.Protocol, rule.LocalPorts,
                rule.Direction, rule.Enabled, rule.Profiles, rule.Action) + Environment.NewLine);
        }

        public void Remove(string Name)
        {
            if (File.Exists(FileName))
            {
                File.WriteAllLines(FileName, File.ReadAllLines(FileName).Where(line => line.Split('\t')[0] != Name));
            }
        }

        public IEnumerator GetEnumerator()
        {
            if (!File.Exists(FileName))
            {
                yield break;
            }

            foreach (string line in File.ReadAllLines(FileName))
            {
                string[] fields = line.Split('\t');

                yield return new FirewallRule
                {
                    Name = fields[0],
                    Description = fields[1],
                    Protocol = int.Parse(fields[2]),
                    LocalPorts = fields[3],
                    Direction = (NET_FW_RULE_DIRECTION_)Enum.Parse(typeof(NET_FW_RULE_DIRECTION_), fields[4]),
                    Enabled = bool.Parse(fields[5]),
                    Profiles = int.Parse(fields[6]),
                    Action = (NET_FW_ACTION_)Enum.Parse(typeof(NET_FW_ACTION_), fields[7])
                };
            }
        }
    }
}
