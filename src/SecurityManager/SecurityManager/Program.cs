/*
 * Command-line tool that creates or deletes a named inbound Windows Firewall allow rule. Main
 * requires administrator rights, then reads -task, -name and, for enable, -ports and -description,
 * ending the process on the first missing or invalid value. A same-named rule is always removed
 * first, so enable replaces it and disable stops there.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Reflection;
using NetFwTypeLib;

namespace SecurityManager
{
    class Program
    {
        /// <summary>
        /// Never returns, because it exits with code 1, so callers need no else branch after it.
        /// The number identifies the failed check, and single quotes around each argument make
        /// stray spaces or empty values visible.
        /// </summary>
        private static void _ShowUsageAndTerminate(string[] arguments, int number)
        {
            string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            string commandLine = "";

            Console.WriteLine("------------------------------------------------------------------------");
            Console.WriteLine("Usage:");
            Console.WriteLine(assemblyName + " -task=enable -ports=\"xxxx,yyyy-zzzz\" -name=\"RuleName\" -description=\"Description\" to create a named rule for port(s)");
            Console.WriteLine(assemblyName + " -task=disable -name=\"RuleName\" to delete named rule");
            Console.WriteLine("Error at " + number.ToString());
            Console.WriteLine("You entered the following (parameters in single quotes):");
            commandLine = assemblyName;
            foreach (string arg in arguments)
            {
                commandLine = commandLine + " \'" + arg + "\'";
            }
            Console.WriteLine(commandLine);
            Console.WriteLine("------------------------------------------------------------------------");
            Environment.Exit(1);
        }

        /// <summary>
        /// Returns the first argument of the form -name=value, matched case-sensitively. An
        /// argument written as -name= counts as found, with an empty value.
        /// </summary>
        private static bool _ExtractArgumentValue(string[] arguments, string argumentName, out string argumentValue)
        {
            argumentValue = "";

            foreach (string arg in arguments)
            {
                if (arg.StartsWith("-" + argumentName + "="))
                {
                    // The prefix check puts argumentName first at index 1, so for "-name=Web" the
                    // start is 1 + 4 + 1 = 6 and the value is "Web".
                    argumentValue = arg.Substring(arg.IndexOf(argumentName) + argumentName.Length + 1);
                    return true;
                }
            }

            return false;
        }

        static void Main(string[] args)
        {
            bool isAdmin = false;
            string ports = "";
            string name = "";
            string description = "";
            string task = "";
            INetFwPolicy2 mgr = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
            INetFwRule firewallRule = (INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);

            isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);

            // Waits for a key so the message stays visible, then exits with code 2, which differs
            // from the usage error code 1.
            if (isAdmin == false)
            {
                Console.WriteLine("------------------------------------------------------------------------");
                Console.WriteLine("Administrator privileges required !");
                Console.WriteLine("------------------------------------------------------------------------");
                Console.ReadKey();
                Environment.Exit(2);
            }

            if (!_ExtractArgumentValue(args, "task", out task))
            {
                _ShowUsageAndTerminate(args, 1);
            }

            if ((task != "enable") && (task != "disable"))
            {
                _ShowUsageAndTerminate(args, 2);
            }

            if (!_ExtractArgumentValue(args, "name", out name))
            {
                _ShowUsageAndTerminate(args, 3);
            }

            if (task == "enable")
            {
                if (!_ExtractArgumentValue(args, "ports", out ports))
                {
                    _ShowUsageAndTerminate(args, 4);
                }

                if (!_ExtractArgumentValue(args, "description", out description))
                {
                    _ShowUsageAndTerminate(args, 5);
                }
            }

            // Runs for both tasks. For disable it is the whole effect, and for enable it keeps an
            // older rule with the same name from existing alongside the new one.
            mgr.Rules.Remove(name);

            if (task == "enable")
            {
                firewallRule.Name = name;
                firewallRule.Description = description;
                // 6 is the IANA protocol number for TCP, so the listed ports are TCP ports.
                firewallRule.Protocol = 6;
                firewallRule.LocalPorts = ports;
                firewallRule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
                firewallRule.Enabled = true;
                // int.MaxValue sets every bit except the sign bit, so the rule applies under any
                // profile flag.
                firewallRule.Profiles = int.MaxValue;
                firewallRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;

                mgr.Rules.Add(firewallRule);
            }
        }
    }
}
