//타입 정보 
public enum GameDataType
{
	GameDataType_CharacterPos,
	GameDataType_ShotStart,
	GameDataType_ShotEnd,
	GameDataType_Map,
	GameDataType_BlockCreate,
	GameDataType_BlockDestroy,
	GameDataType_BlockDurationZero,
	GameDataType_ComboAttack,
	GameDataType_AttackDiscountByCreateBlock,
	GameDataType_UseSkill,
	GameDataType_Lose,
	GameDataType_InteractiveTurnCount,
	GameDataType_BlockMove,
	GameDataType_UpdateWallBox,
	GameDataType_TurnEnd,
}

/// <summary>
/// Not aligned with GameDataType: BlockCreate is 0 here but GameDataType_BlockCreate is 4, so never
/// cast between them.
/// </summary>
public enum GameEventType
{
	None = -1,
	
	BlockCreate,
	//GameDataType_BlockCreate 
	//Duration 이 완료되었을 때
	
	BlockDurationZero,
	//GameDataType_BlockDurationZero
	BlockDestroy,
	//GameDataType_BlockDestroy 
	
	SyncGameData,
	//나머지 GameDataType cs 지원 
	SyncBlockEvent,
	//blokc 관련 event cs 지원 
	
}
