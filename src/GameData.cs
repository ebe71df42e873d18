/*
 * Decodes game events from a received packet. DecodeGameData reads a type code, GameDataFactory
 * builds the matching subclass, and that subclass's Init reads its own fields in a fixed order.
 * Each subclass sets its type in its constructor, so type matches the class. The packet is read
 * sequentially, so the field order in every Init must match the sender's, or every later field
 * shifts. MapData holds one block entry for the map and block-create events.
 */
using System.Collections.Generic;
using UnityEngine;

//--------------------------------------------------
// マップ情報データ
// 初期化用
//--------------------------------------------------
public class MapData
{
	/// <summary>
	/// One block entry, filled in the order x, y, blockInfoKey, initDuration, duration, wallTurn by
	/// GameDataMap and GameDataBlockCreate.
	/// </summary>
	public int x;
	public int y;
	public int blockInfoKey;
	public int initDuration;
	public int duration;
	public int wallTurn;
}

//--------------------------------------------------
// ゲームデータ
// サーバーから送られてくるStringデータ解析用
//--------------------------------------------------
public class GameData
{
	/// <summary>
	/// Set only through SetType from subclass constructors.
	/// </summary>
	private GameDataType m_type;
	
	public GameDataType type {get{return m_type;}}
	
	public void SetType(GameDataType type)
	{
		m_type = type;
	}
	
	/// <summary>
	/// The base reads nothing; subclasses call it first and then read their own fields.
	/// </summary>
	public virtual void Init(ReceivePacket packet)
	{
		
	}
	
	public static GameData DecodeGameData(ReceivePacket packet)
	{
		// The type code comes first, and everything after it belongs to the subclass's Init.
		GameDataType type   = (GameDataType)packet.Decode2();
		GameData data = GameDataFactory.CreateGameData(type);
		data.Init(packet);
		return data;
	}
}

public class GameDataFactory
{
	/// <summary>
	/// Each known type maps to a new instance; an unknown type logs an error and returns null.
	/// </summary>
	public static GameData CreateGameData(GameDataType type)
	{
		GameData data = null;
		switch (type)
		{
		case GameDataType.GameDataType_CharacterPos:
			data = new GameDataCharacterPos();
			break;
		case GameDataType.GameDataType_ShotStart:
			data = new GameDataShotStart();
			break;
		case GameDataType.GameDataType_ShotEnd:
			data = new GameDataShotEnd();
			break;
		case GameDataType.GameDataType_Map:
			data = new GameDataMap();
			break;
		case GameDataType.GameDataType_BlockCreate:
			data = new GameDataBlockCreate();
			break;
		case GameDataType.GameDataType_BlockDestroy:
			data = new GameDataBlockDestroy();
			break;
		case GameDataType.GameDataType_BlockDurationZero:
			data = new GameDataBlockDurationZero();
			break;
		case GameDataType.GameDataType_ComboAttack:
			data = new GameDataComboAttack();
			break;
		case GameDataType.GameDataType_AttackDiscountByCreateBlock:
			data = new GameDataAttackDiscountByCreateBlock();
			break;
		case GameDataType.GameDataType_UseSkill:
			data = new GameDataUseSkill();
			break;
		case GameDataType.GameDataType_Lose:
			data = new GameDataLose();
			break;
		case GameDataType.GameDataType_InteractiveTurnCount:
			data = new GameDataInteractiveTurnCount();
			break;
		case GameDataType.GameDataType_BlockMove:
			data = new GameDataBlockMove();
			break;
		case GameDataType.GameDataType_UpdateWallBox:
			data = new GameDataUpdateWallBox();
			break;
		case GameDataType.GameDataType_TurnEnd:
			data = new GameDataTurnEnd();
			break;
			
		default:
			Debug.LogError("[GameData] Invalid GameDataType : " + type);
			break;
		}
		return data;
	}
}

/// <summary>
/// Reads two floats, x then y.
/// </summary>
public class GameDataCharacterPos : GameData
{
	private Vector2 m_pos = Vector2.zero;
	
	public GameDataCharacterPos()
	{
		SetType(GameDataType.GameDataType_CharacterPos);
	}
	
	public Vector2 pos
	{
		get{return m_pos;}
		set{m_pos = value;}
	}
	
	public override void Init(ReceivePacket packet)
	{
		base.Init(packet);
		
		m_pos.x = packet.DecodeFloat();//(world Pos)x
		m_pos.y = packet.DecodeFloat();//(world Pos)y
	}
}

public class GameDataShotStart : GameData
{
	private Vector2 m_pos = Vector2.zero;
	/// <summary>
	/// Filled by Init after a count read just before the angles.
	/// </summary>
	private List<float> m_angles = new List<float>();
	
	public GameDataShotStart()
	{
		SetType(GameDataType.GameDataType_ShotStart);
	}
	
	public Vector2 pos
	{
		get{return m_pos;}
		set{m_pos = value;}
	}
	
	public List<float> angles
	{
		get{return m_angles;}
	}
	
	public override void Init(ReceivePacket packet)
	{
		base.Init(packet);
		
		m_pos.x = packet.DecodeFloat();//x
		m_pos.y = packet.DecodeFloat();//y
		// The count comes first and then that many angles, so a count of 3 reads three floats.
		int shotNum = packet.Decode1();//sho数
		for(int i=0;i<shotNum;i++)
		{
			float angle = packet.DecodeFloat(); //角度
			m_angles.Add(angle);
		}
	}
}

/// <summary>
/// Carries nothing beyond its type.
/// </summary>
public class GameDataShotEnd : GameData
{
	public GameDataShotEnd()
	{
		SetType(GameDataType.GameDataType_ShotEnd);
	}
	
	public override void Init (ReceivePacket packet)
	{
		base.Init (packet);
	}
}

/// <summary>
/// Reads the combo total, then a block count, then that many entries in MapData's order.
/// </summary>
public class GameDataMap : GameData
{
	private int m_combo;//合計コンボ数
	private List<MapData> m_mapData = new List<MapData>();//設置したブロック情報
	
	public GameDataMap()
	{
		SetType(GameDataType.GameDataType_Map);
	}
	
	public int combo
	{
		get{return m_combo;}
		set{m_combo = value;}
	}
	
	public List<MapData> mapData
	{
		get{return m_mapData;}
	}
	
	public override void Init(ReceivePacket packet)
	{
		base.Init(packet);
		
		m_combo = packet.Decode2();
		
		//新しくデータが送られてくるので、必ずクリアしないといけない
		m_mapData.Clear();
		
		int mapNum = packet.Decode2();//マップに生成されたブロック数
		for(int i=0;i<mapNum;i++)
		{
			MapData data = new MapData();
			data.x = packet.Decode1();
			data.y = packet.Decode1();
			// The value is cast to int before it is stored.
			data.blockInfoKey = (int)packet.Decode4();
			data.initDuration = packet.Decode2();
			data.duration = packet.Decode2();
			data.wallTurn = packet.Decode1();
			m_mapData.Add(data);
		}
	}
}

/// <summary>
/// Same entry layout as GameDataMap but without the combo value in front.
/// </summary>
public class GameDataBlockCreate : GameData
{
	private List<MapData> m_mapData = new List<MapData>();//設置したブロック情報
	
	public GameDataBlockCreate()
	{
		SetType(GameDataType.GameDataType_BlockCreate);
	}
	
	public List<MapData> mapData
	{
		get{return m_mapData;}
	}
	
	public override void Init(ReceivePacket packet)
	{
		base.Init(packet);
		
		m_mapData.Clear();
		
		int mapNum = packet.Decode2();//マップに生成されたブロック数
		for(int i=0;i<mapNum;i++)
		{
			MapData data = new MapData();
			data.x = packet.Decode1();
			data.y = packet.Decode1();
			data.blockInfoKey = (int)packet.Decode4();
			data.initDuration = packet.Decode2();
			data.duration = packet.Decode2();
			data.wallTurn = packet.Decode1();
			m_mapData.Add(data);
		}
	}
}

/// <summary>
/// Reads the combo, then a count, then that many coordinate pairs stored as Vector2.
/// </summary>
public class GameDataBlockDestroy : GameData
{
	private int m_combo;//合計コンボ数
	private List<Vector2> m_pos = new List<Vector2>();//消えたブロック座標
	
	public GameDataBlockDestroy()
	{
		SetType(GameDataType.GameDataType_BlockDestroy);
	}
	
	public int combo
	{
		get{return m_combo;}
		set{m_combo = value;}
	}
	
	public List<Vector2> pos
	{
		get{return m_pos;}
	}
	
	public override void Init(ReceivePacket packet)
	{
		base.Init(packet);
		
		m_combo = packet.Decode2();
		
		int count = packet.Decode2();//消えた数
		for(int i=0;i<count;i++)
		{
			Vector2 pos = Vector2.zero;
			// Grid coordinates are stored in a float Vector2.
			pos.x = packet.Decode1();
			pos.y = packet.Decode1();
			m_pos.Add(pos);
		}
	}
}
/// <summary>
/// Same packet layout as GameDataBlockDestroy.
/// </summary>
public class GameDataBlockDurationZero : GameData
{
	private int m_combo;//合計コンボ数
	private List<Vector2> m_pos = new List<Vector2>();//消えたブロック座標
	
	public GameDataBlockDurationZero()
	{
		SetType(GameDataType.GameDataType_BlockDurationZero);
	}
	
	public int combo
	{
		get{return m_combo;}
		set{m_combo = value;}
	}
	
	public List<Vector2> pos
	{
		get{return m_pos;}
	}
	
	public override void Init(ReceivePacket packet)
	{
		base.Init(packet);
		
		m_combo = packet.Decode2();
		
		int count = packet.Decode2();//消えた数
		for(int i=0;i<count;i++)
		{
			Vector2 pos = Vector2.zero;
			pos.x = packet.Decode1();
			pos.y = packet.Decode1();
			m_pos.Add(pos);
		}
	}
}

/// <summary>
/// Reads six values in field order, then four mirror flags.
/// </summary>
public class GameDataComboAttack : GameData
{
	private int m_sendIdx;
	private int m_combo;//合計コンボ数
	private int m_attackAllCount;//攻撃に使用するパネル数
	private int m_attackedCount;//攻撃に使用する前のパネル数
	private int m_discountAttackedCount;//割引き後の攻撃に使用する前のパネル数
	private int m_attackCount;//実際の攻撃回数
	private List<bool> m_isMirror;//パネル内ブロック鏡
	
	public GameDataComboAttack()
	{
		SetType(GameDataType.GameDataType_ComboAttack);
	}
	
	public int sendIdx
	{
		get{return m_sendIdx;}
		set{m_sendIdx = value;}
	}
	
	public int combo
	{
		get{return m_combo;}
		set{m_combo = value;}
	}
	
	public int attackAllCount
	{
		get{return m_attackAllCount;}
		set{m_attackAllCount = value;}
	}
	
	public int attackedCount
	{
		get{return m_attackedCount;}
		set{m_attackedCount = value;}
	}
	
	public int discountAttackedCount
	{
		get{return m_discountAttackedCount;}
		set{m_discountAttackedCount = value;}
	}
	
	public int attackCount
	{
		get{return m_attackCount;}
		set{m_attackCount = value;}
	}
	
	public List<bool> isMirror
	{
		get{return m_isMirror;}
		set{m_isMirror = value;}
	}
	
	public override void Init(ReceivePacket packet)
	{
		base.Init(packet);

		m_sendIdx = packet.Decode2();
		m_combo = packet.Decode2();
		m_attackAllCount = packet.Decode2();
		m_attackedCount = packet.Decode2();
		m_discountAttackedCount = packet.Decode2();
		m_attackCount = packet.Decode2();
		// The list is created on the first Init that finds it null.
		if(m_isMirror == null) m_isMirror = new List<bool>();
		// Exactly four flags are read; 1 becomes true and any other value false.
		for(int i = 0; i < 4; ++i)
		{
			m_isMirror.Add(packet.Decode1() == 1 ? true : false);
		}
	}
}

/// <summary>
/// Reads sendIdx, then discount.
/// </summary>
public class GameDataAttackDiscountByCreateBlock : GameData
{
	private int m_sendIdx;
	private int m_discount;
	
	public GameDataAttackDiscountByCreateBlock()
	{
		SetType(GameDataType.GameDataType_AttackDiscountByCreateBlock);
	}
	
	public int sendIdx
	{
		get{return m_sendIdx;}
		set{m_sendIdx = value;}
	}
	
	public int discount
	{
		get{return m_discount;}
		set{m_discount = value;}
	}
	
	public override void Init(ReceivePacket packet)
	{
		base.Init(packet);
		
		m_sendIdx = packet.Decode2();
		m_discount = packet.Decode2();
	}
}

/// <summary>
/// Reads skillIndex, skillId and mirrorTime in that order.
/// </summary>
public class GameDataUseSkill : GameData
{
	private int m_skillIndex;
	private int m_skillId;
	private int m_mirrorTime;//鏡時間
	
	public GameDataUseSkill()
	{
		SetType(GameDataType.GameDataType_UseSkill);
	}
	
	public int skillIndex
	{
		get{return m_skillIndex;}
		set{m_skillIndex = value;}
	}
	
	public int skillId
	{
		get{return m_skillId;}
		set{m_skillId = value;}
	}
	
	public int mirrorTime
	{
		get{return m_mirrorTime;}
		set{m_mirrorTime = value;}
	}
	
	public override void Init(ReceivePacket packet)
	{
		base.Init(packet);
		
		m_skillIndex = packet.Decode1();
		m_skillId = packet.Decode2();
		m_mirrorTime = packet.Decode2();
	}
}

/// <summary>
/// Reads a single rank value.
/// </summary>
public class GameDataLose : GameData
{
	private int m_rank;
	
	public GameDataLose()
	{
		SetType(GameDataType.GameDataType_Lose);
	}
	
	public int rank
	{
		get{return m_rank;}
		set{m_rank = value;}
	}
	
	public override void Init(ReceivePacket packet)
	{
		base.Init(packet);
		
		m_rank = packet.Decode1();
	}
}

/// <summary>
/// Reads skillId, then itemCount.
/// </summary>
public class GameDataInteractiveTurnCount : GameData
{
	private int m_skillId;
	private int m_itemCount;
	
	public GameDataInteractiveTurnCount()
	{
		SetType(GameDataType.GameDataType_InteractiveTurnCount);
	}
	
	public int skillId
	{
		get{return m_skillId;}
		set{m_skillId = value;}
	}
	
	public int itemCount
	{
		get{return m_itemCount;}
		set{m_itemCount = value;}
	}
	
	public override void Init(ReceivePacket packet)
	{
		base.Init(packet);
		
		m_skillId = packet.Decode2();
		m_itemCount = packet.Decode2();
	}
}

/// <summary>
/// Reads the from coordinates, then the to coordinates.
/// </summary>
public class GameDataBlockMove : GameData
{
	private int m_fromX;
	private int m_fromY;
	private int m_toX;
	private int m_toY;
	
	public GameDataBlockMove()
	{
		SetType(GameDataType.GameDataType_BlockMove);
	}
	
	public int fromX
	{
		get{return m_fromX;}
		set{m_fromX = value;}
	}
	
	public int fromY
	{
		get{return m_fromY;}
		set{m_fromY = value;}
	}
	
	public int toX
	{
		get{return m_toX;}
		set{m_toX = value;}
	}
	
	public int toY
	{
		get{return m_toY;}
		set{m_toY = value;}
	}
	
	public override void Init(ReceivePacket packet)
	{
		base.Init(packet);
		
		m_fromX = packet.Decode1();
		m_fromY = packet.Decode1();
		m_toX = packet.Decode1();
		m_toY = packet.Decode1();
	}
}

public class GameDataUpdateWallBox : GameData
{
	private int m_posX;
	private int m_posY;
	/// <summary>
	/// Stored as the int that was read, not converted to bool.
	/// </summary>
	private int m_isOn;
	
	public GameDataUpdateWallBox()
	{
		SetType(GameDataType.GameDataType_UpdateWallBox);
	}
	
	public int posX
	{
		get{return m_posX;}
		set{m_posX = value;}
	}
	
	public int posY
	{
		get{return m_posY;}
		set{m_posY = value;}
	}
	
	public int isOn
	{
		get{return m_isOn;}
		set{m_isOn = value;}
	}
	
	public override void Init(ReceivePacket packet)
	{
		base.Init(packet);
		
		m_posX = packet.Decode1();
		m_posY = packet.Decode1();
		m_isOn = packet.Decode1();
	}
}

/// <summary>
/// Has no Init override, so nothing is read after the type.
/// </summary>
public class GameDataTurnEnd : GameData
{
	public GameDataTurnEnd()
	{
		SetType(GameDataType.GameDataType_TurnEnd);
	}
}
