/*
 * Builds a new list of command instances for a protocol version on each call, using reflection.
 * Every type in the executing assembly whose namespace is the command-list namespace is
 * instantiated, and it is kept if its SupportedVersion covers the requested version.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using AutoLinkProtocol.Commands.List;

namespace AutoLinkProtocol.Commands
{
    public static class CmdFactory
    {  
        public static List<Command> CmdList(int version)
        {
            Type[] types = Assembly.GetExecutingAssembly().GetTypes();
            List<Command> cmdList = new List<Command>();

            for (int i = 0; i < types.Length; i++)
            {
                if (types[i].Namespace == StringResource.CMD_LIST_NAMESPACE)
                {
                    // Each type in that namespace must have a public parameterless constructor and
                    // derive from Command, or this call or the later cast fails.
                    object obj = types[i].GetConstructor(Type.EmptyTypes).Invoke(new object[] {});

                    object value = types[i].GetProperty(StringResource.SUPPORTED_VERSION).GetValue(obj, new object[] { });

                    int supportedVersion = 0;

                    if (int.TryParse(value.ToString(), out supportedVersion))
                    {
                        // Keeps the command when every bit of version is set in SupportedVersion:
                        // supported 3 with version 2 gives 2, kept; supported 1 with version 2
                        // gives 0, dropped; version 0 keeps all.
                        if ((supportedVersion & version) == version)
                        {
                            cmdList.Add((Command)obj);
                        }
                    }
                }
            }
            return cmdList;
        }
    }
}
