/*
 * Holds the version parts in a lazily created singleton that Release drops so the next access
 * builds a fresh one. ShowVersion formats the parts for display, and VersionNum packs them into
 * one integer.
 */
using UnityEngine;
using System;


public class Version
{
    public int MajorVersion;													// 게임쇄신시 사용하는 버전
	public int BinaryVersion	= 927;											// 개발중인 버전, 건너뛰지 않고 증가한다. 외부 릴리즈시에는 변경하지 않는다.
	public int QA_TestVersion	= 0;	    									// QA 테스트를 위해 발생

	public Version()
	{	
	}
    
	private static Version m_inst = null;
	public  static Version Inst
	{
		get
		{
			if(m_inst == null)
			{
				m_inst = new Version();
			}
			return m_inst;
		}
	}
	
	public static void Release()
	{
		m_inst = null;
	}
	
	public string ShowVersion{
		get{			
			if(NetworkManager.Inst.ServerType == NetworkManager.GameServerType.Release ||
				NetworkManager.Inst.ServerType == NetworkManager.GameServerType.ReleaseChina)
			{
				// BinaryVersion is split into hundreds and remainder: Major 1 and Binary 927 give
				// "1.09.27".
				return string.Format("{0}.{1:00}.{2:00}",MajorVersion,BinaryVersion/100,BinaryVersion%100);
			}
			// Non-release servers append the QA number and the server name, for example
			// "1.09.27_00_" followed by the name.
			return string.Format("{0}.{1:00}.{2:00}_{3:00}_{4}", MajorVersion, BinaryVersion/100, BinaryVersion%100, QA_TestVersion, NetworkManager.Inst.ServerName); 
		}
	}
	
	public int VersionNum
	{
		get{
			// Major 1, Binary 927 and QA 0 give 1092700. The packed numbers keep their order only
			// while BinaryVersion is below 10000 and QA_TestVersion is below 100.
			return ( (MajorVersion * 10000 + BinaryVersion) * 100 + QA_TestVersion );
		}
	}

}
