/*
 * Plays a light vibration only when VibrationRight is on, and a heavy one only when VibrationWrong
 * is on.
 */
using UnityEngine;
using Zenject;

public class VibroManager {

    [Inject] private RuntimeGameConfig     _runtimeGameConfig;

    
    public  void    PlayVibroLight()
    {
        if (_runtimeGameConfig.Settings.VibrationRight)
        {
            VibroWrapper.PlayVibroLight();
        }
    }

    public void PlayVibroHeavy()
    {
        if (_runtimeGameConfig.Settings.VibrationWrong)
        {
            VibroWrapper.PlayVibroHeavy();
        }
    }
}
