using UnityEngine;

public class PowerUpPref : MonoBehaviour
{
    public PowerUp PowerUpType;

    private void Update()
    {
        // A living player on this cell picks the power-up up.
        Pref pref = GetComponent<Pref>();
        PlayerModel player = PlayerStorage.Instance.GetPlayerAtPos(pref.Position);

        if (player != null && !player.PlayerControl.IsDead)
        {
            GameManager.Instance.AddPowerUpToPlayer(player, PowerUpType);
            MapStorage.Instance.Destroy(pref);
        }
    }
}
