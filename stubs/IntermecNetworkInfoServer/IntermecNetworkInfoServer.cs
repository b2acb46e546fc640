// Stand-in for the host installation's network-information server, which finds and commands
// devices on networks and is reached through COM; it is not rebuilt here. This assembly holds
// only the interfaces and members that the version browser calls, and the version attributes
// that its AutoDeploy row reads. It has no classes: Mono cannot create COM ProgIDs, so the
// discovery and tools checks add no rows here.
using System;
using System.Reflection;

[assembly: AssemblyVersion("1.0.0.0")]
// major.minor.yymmdd: the AutoDeploy row shows the yymmdd part as its build date.
[assembly: AssemblyInformationalVersion("1.0.260801")]

namespace IntermecNetworkInfoServer
{
	public interface INetworkDevice5
	{
		String GetUidTypeByQueueName(String queueName);
		String GetAssetMessageByQueueName(String queueName);
		String GetNameByQueueName(String queueName);
		String GetUidModelByQueueName(String queueName);
	}

	public interface ILan
	{
		String[] GetDeviceList(int lanID);
	}

	public interface ILanList
	{
		int[] LanList { get; }
	}

	public interface IDeviceTypeSpecificTools
	{
		String[] GetToolsForComponent(String componentName);
		String GetVersion(String toolName);
	}
}
