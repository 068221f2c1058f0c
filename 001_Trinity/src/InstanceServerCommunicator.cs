/*
 * While enabled, it registers one handler for new-process requests, which carry a config string
 * and a bool, and one for kill requests, which carry a process string. Both are keyed by the
 * static MsgRequest strings. It also declares the pipe message codes and a holder type for a pipe
 * name, a message code and one string and one bool payload.
 */
using UnityEngine;

public class InstanceServerCommunicator : MonoBehaviour 
{
	/*
	 * This is the class to do communication with the InstanceServer service
	 * which lets this process request new processes to be spawned.
	 */
	 
	/*
	 * _________________________ ESSENTIALS _________________________
	 */
    public string PipeName = "InstanceServerService";
    /// <summary>
    /// Explicit values give each message a fixed code of 0, 1 or 2.
    /// </summary>
    public enum PipeMessages
    {
        SHUTDOWN = 0x0,
        ADD_PROCESS = 0x1,
		KILL_PROCESS = 0x2
    }
	
	/// <summary>
	/// Gathers the pipe name, message code and payload values into one object.
	/// </summary>
	protected class ThreadParam
	{
		public string pipeName;
		public PipeMessages message;
		public string sdata;
		public bool bdata;
	}
	
	public void OnEnable()
	{
		Messenger<string,bool>.AddListener(gameObject,MsgRequestNewProcess,OnRequestNewProcess);
		Messenger<string>.AddListener(gameObject,MsgRequestKillProcess,OnRequestKillProcess);
	}
	public void OnDisable()
	{
		Messenger<string,bool>.RemoveListener(gameObject,MsgRequestNewProcess,OnRequestNewProcess);
		Messenger<string>.RemoveListener (gameObject,MsgRequestKillProcess,OnRequestKillProcess);
	}
	
	/*
	 * _________________________ END ESSENTIALS _________________________
	 */
	
	public static string MsgRequestNewProcess = "InstanceServer::RequestNewProcess";
	public static string MsgRequestKillProcess = "InstanceServer::RequestKillProcess";
	
	public void OnRequestNewProcess( ref string configID, ref bool permanent )
	{
	}
	
	public void OnRequestKillProcess( ref string processID )
	{
	}
}
