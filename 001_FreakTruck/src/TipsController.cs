/*
 * Shows a random English tip from a TipScriptableObject asset in a TextMeshPro label each time the
 * component is enabled.
 */
using TMPro;
using UnityEngine;

public class TipsController : MonoBehaviour
{
    public TextMeshProUGUI TM;
    public TipScriptableObject TipsObject;

    void Start()
    { }

    void OnEnable()
    {
        // Range with int bounds leaves out the upper bound, so any index of TipsEN can be picked;
        // the array needs at least one entry.
        TM.text = TipsObject.TipsEN[UnityEngine.Random.Range(0,TipsObject.TipsEN.Length)].ToString();
    }
}

[CreateAssetMenu(fileName = "Data", menuName = "Inventory/List", order = 1)]
public class TipScriptableObject : ScriptableObject
{
    public string objectName = "TipsObj";
    public string[] TipsEN;
    public string[] TipsRU;
}
