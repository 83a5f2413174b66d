/*
 * A ScriptableObject installer, created from the asset menu, that binds its assigned GameConfig
 * instance eagerly into the container.
 */
using UnityEngine;
using Zenject;

[CreateAssetMenu(fileName = "GameConfigInstaller", menuName = "Installers/GameConfigInstaller")]
public class GameConfigInstaller : ScriptableObjectInstaller<GameConfigInstaller>
{
    public GameConfig GameConfig;
    public RuntimeGameConfig RuntimeGameConfig;

    public override void InstallBindings()
    {
        Container.BindInstance(GameConfig).NonLazy();
    }
}
