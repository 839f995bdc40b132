using UnityEngine;
using NSProfile;

public class NGUISetupShopMenu : MonoBehaviour
{
}
