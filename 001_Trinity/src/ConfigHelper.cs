/*
 * Builds paths to the server, lobby and standalone client config files. The directory defaults to
 * Application.dataPath and the file name to the given default. The argument that follows
 * -configPath or -configName on the command line overrides each of them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ConfigHelper
{
	public static string GetServerConfig()
	{
		return ConfigHelper.GetConfigPath() + "/" + ConfigHelper.GetConfigFilename("serverconfig.txt");
	}

	public static string GetLobbyConfig()
	{
		return ConfigHelper.GetConfigPath() + "/" + ConfigHelper.GetConfigFilename("lobbyconfig.txt");
	}

	public static string GetStandaloneClientConfig()
	{
		return ConfigHelper.GetConfigPath() + "/" + ConfigHelper.GetConfigFilename("clientconfig.txt");
	}

	protected static string GetConfigPath()
	{
		string dataPath = Application.dataPath;
		string[] commandLineArgs = Environment.GetCommandLineArgs();
		if (commandLineArgs != null && commandLineArgs.Length > 0)
		{
			List<string> args = new List<string>(commandLineArgs);
			if (args.Contains("-configPath"))
			{
				// Only the first occurrence counts. Example: "-configPath /srv/cfg" with the
				// default name gives "/srv/cfg/serverconfig.txt".
				int index = args.IndexOf("-configPath");
				dataPath = args[index + 1];
			}
		}
		return dataPath;
	}

	protected static string GetConfigFilename(string defaultName)
	{
		string fileName = defaultName;
		string[] commandLineArgs = Environment.GetCommandLineArgs();
		if (commandLineArgs != null && commandLineArgs.Length > 0)
		{
			List<string> args = new List<string>(commandLineArgs);
			if (args.Contains("-configName"))
			{
				int index = args.IndexOf("-configName");
				fileName = args[index + 1];
			}
		}
		return fileName;
	}
}
