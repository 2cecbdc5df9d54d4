// Stand-in for the game's PlayMaker FSM component: only what the mod reads and writes by reflection.
using UnityEngine;

public class PlayMakerFSM : Component
{
    public Fsm Fsm { get; } = new Fsm();
    public string FsmName => Fsm.Name;
}

public class Fsm
{
    public string Name { get; set; }
    public FsmVariables Variables { get; } = new FsmVariables();
}

public class FsmVariables
{
    public FsmFloat[] FloatVariables { get; set; } = new FsmFloat[0];
    public FsmInt[] IntVariables { get; set; } = new FsmInt[0];
}

public class FsmFloat
{
    public string Name { get; set; }
    public float Value { get; set; }
}

public class FsmInt
{
    public string Name { get; set; }
    public int Value { get; set; }
}
