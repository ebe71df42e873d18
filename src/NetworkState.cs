// How a stage-mode player is seated: a local player, passed as the team index (0, not the empty -1).
public enum NetworkState { NPC = 0 }
