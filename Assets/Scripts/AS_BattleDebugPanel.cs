/*
 * Overlays a battle debug menu that scales a layout drawn for a 1080x1920 screen, changes game
 * speed and calls debug hooks on the battle controller. Start must run first, because it fetches
 * that controller and hides the panel when the global debug flag is off.
 */
using UnityEngine;

public class AS_BattleDebugPanel : MonoBehaviour {

    private GameObject battleMainObject = null;
    private AS_BattleMainBaseClass battleMain = null;

    private Vector3 scale;    
    private float originalWidth = 1080f;
    private float originalHeight = 1920f;

    public GUISkin skin;

    void Start()
    {
        battleMain = null;
        // The controller is looked up on the object named "Main Camera". If that object is absent
        // or lacks the component, battleMain stays null.
        battleMainObject = GameObject.Find("Main Camera");
        if (battleMainObject != null)
            {
               battleMain = battleMainObject.GetComponent<AS_BattleMainBaseClass>();
            }

		if (!AS_GlobalData.Instance.isShowBattleDebugPanel)
		{
			gameObject.SetActive(false);
		}
    }

    void OnGUI()
    {
        GUI.skin = skin;

        // Each axis scales by actual size over reference size. On a 540x960 screen both factors
        // are 0.5, so a button 300 wide draws 150 pixels wide.
        scale.x = Screen.width / originalWidth;
        scale.y = Screen.height / originalHeight;
        scale.z = 1;
        var svMat = GUI.matrix;
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, scale);        

        GUILayout.Label("Speed", GUILayout.Width(300f), GUILayout.Height(100f));

        // Time.timeScale is both read and written here, so the slider shows the current speed and
        // sets it between 1x and 10x.
        Time.timeScale = GUILayout.HorizontalSlider(Time.timeScale, 1.0f, 10.0f, GUILayout.Width(300f), GUILayout.Height(100f));

        if( GUILayout.Button("Player HP Full", GUILayout.Width(300f), GUILayout.Height(100f)) )
        {
            battleMain.DebugSetHPFull();
        }

        if( GUILayout.Button("Player SP Full", GUILayout.Width(300f), GUILayout.Height(100f)) )
        {
            battleMain.DebugSetSPFull();
        }
        
        if( GUILayout.Button("Player Charge", GUILayout.Width(300f), GUILayout.Height(100f)) )
        {
            battleMain.DebugSetPlayerCharge();
        }

        if( GUILayout.Button("Player Dying", GUILayout.Width(300f), GUILayout.Height(100f)) )
        {
            battleMain.DebugSetPlayerDying();
        }

        if( GUILayout.Button("Enemy Dead", GUILayout.Width(300f), GUILayout.Height(100f)) )
        {
            battleMain.DebugSetEnemyDead();
        }

        if( GUILayout.Button("Enemy HP Full", GUILayout.Width(300f), GUILayout.Height(100f)) )
        {
            battleMain.DebugSetEnemyHPPercentage(100);
        }

        // Restoring the saved matrix keeps this scaling from affecting GUI drawn later in the
        // frame.
        GUI.matrix = svMat;
    }
}
