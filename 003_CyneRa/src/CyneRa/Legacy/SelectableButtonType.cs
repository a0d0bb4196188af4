using UnityEngine;

namespace CyneRa.Legacy
{
    //No default needs to be inverse of the tool number stored at start of design string
    public enum SelectableButtonType {None=-1, StartPoint=0, EndPoint=1,
        IceBlock=2, LavaBlock=3, Zombie=4, SingleJump=5,
        InfiniteJump=6, SpringBoard=7, SpeedBoots=8,
        GrassBlock=9, BrickBlock=10, StoneBlock=11, WoodBlock=12,
        Monster=13, FastMonster=14,
        Button=15, Billboard=16,
        Person=17, Checkpoint=18,
        DesignDisplay=19, CameraPosition=20,
        CameraTarget=21,
        Quiz = 22,
        Timer = 23,
        Portal = 24
    }
}
