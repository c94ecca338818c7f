/*
 * Declares the managed view of the Windows Firewall COM API that the program uses: a policy object
 * exposes its rule collection, and rules are filled in through INetFwRule's settable properties
 * and then added to or removed from that collection by name. The TypeIdentifier attributes mark
 * these as embedded interop types, so only the members declared here can be called. Each
 * accessor's DispId must match the dispatch ID of the native member it stands for.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    [ComImport]
    [Guid("98325047-C671-4174-8D81-DEFCD3F03186")]
    [TypeIdentifier()]
    public interface INetFwPolicy2
    {
        INetFwRules Rules
        {
            [DispId(7)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport]
    [Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2")]
    [TypeIdentifier]
    public interface INetFwRule
    {
        string Name
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        string Description
        {
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(2)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Protocol is a raw integer protocol number rather than an enum, so callers pass plain
        /// values such as 6.
        /// </summary>
        int Protocol
        {
            [DispId(5)]
            get;
            [DispId(5)]
            [param: In]
            set;
        }

        string LocalPorts
        {
            [DispId(6)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(6)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        NET_FW_RULE_DIRECTION_ Direction
        {
            [DispId(11)]
            get;
            [DispId(11)]
            [param: In]
            set;
        }

        bool Enabled
        {
            [DispId(14)]
            get;
            [DispId(14)]
            [param: In]
            set;
        }

        int Profiles
        {
            [DispId(16)]
            get;
            [DispId(16)]
            [param: In]
            set;
        }

        NET_FW_ACTION_ Action
        {
            [DispId(18)]
            get;
            [DispId(18)]
            [param: In]
            set;
        }
    }

    /// <summary>
    /// Deriving from IEnumerable lets callers iterate existing rules with foreach, though only Add
    /// and Remove are declared.
    /// </summary>
    [ComImport]
    [Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009")]
    [TypeIdentifier]
    public interface INetFwRules : IEnumerable
    {
        [DispId(2)]
        void Add([In, MarshalAs(UnmanagedType.Interface)] INetFwRule rule);

        [DispId(3)]
        void Remove([In, MarshalAs(UnmanagedType.BStr)] string Name);
    }

    /// <summary>
    /// BLOCK and ALLOW take the implicit values 0 and 1 and cross to COM unchanged, so the member
    /// order must stay as it is.
    /// </summary>
    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_ACTION_")]
    public enum NET_FW_ACTION_
    {
        NET_FW_ACTION_BLOCK,
        NET_FW_ACTION_ALLOW,
        NET_FW_ACTION_MAX
    }

    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_RULE_DIRECTION_")]
    public enum NET_FW_RULE_DIRECTION_
    {
        /// <summary>
        /// Numbering starts at 1 explicitly, unlike NET_FW_ACTION_, so these values must not be
        /// reordered or left implicit.
        /// </summary>
        NET_FW_RULE_DIR_IN = 1,
        NET_FW_RULE_DIR_OUT = 2,
        NET_FW_RULE_DIR_MAX = 3
    }
}
