/// <summary>A customer's face. Global: NpcAgent, NpcFaceRig and NpcVisualRig import no KitchenRivals namespace.</summary>
public enum NpcMood { Happy, Neutral, Angry, Delighted, Impatient }
