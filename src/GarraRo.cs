/*
 * Shows a picture overlay on top of the village. Start puts the village into its LanriTraAD state
 * and hides the second set of tutorial screens. OnGUI then draws DisplayedPicture with a back
 * button, and a tap on the image opens LinkURL; either action sets ShouldClose. The next Update
 * calls Close, which destroys the texture, puts the village back into its playing state, saves the
 * grid and destroys this object.
 */
using UnityEngine;

public class GarraRo : MonoBehaviour {
  public enum ControlsEnum
  {
    Image,
    BackButton,
    BackButtonText,
    Title,
  };
  
  public GameObject Controls;
  public GUISkin Skin;
  VillageScript Village;
  
  public static Texture2D DisplayedPicture;
  public static Texture2D MostRecentlyDownloadedPicture;
  public static string LinkURL;
  public static bool DownloadedPictureSuccessfully = false;
  
  bool ShouldClose = false;
  
  public static string PictureURL=null;
  
  void Start () {
    Village = FindObjectOfType(typeof(VillageScript)) as VillageScript;
    
    Village.changeVillageState(VillageScript.villageStates.LanriTraAD);
    Village.ShowTutorialScreens2(false);
  }
  
  void OnGUI () {
    GUI.depth = -100;
    
    GUI.skin = Skin;
    GameUtil.SetControlPrefab(Controls);
    
    GameUtil.DrawControl(ControlsEnum.Image, DisplayedPicture);
    
    // This rect is read right after the image is drawn and before any other control, so the tap
    // test below checks the image's area.
    Rect ImageRect = GameUtil.m_LastRect;
    
    float margin = 5;
    if (GameUtil.DrawControl(ControlsEnum.BackButton, new Vector2((DisplayedPicture.width * 0.5f) - margin, -(DisplayedPicture.height * 0.5f) + margin)) && !ShouldClose)
    {
      ShouldClose = true;
    }
    
    // Touch y is flipped with Screen.height because GUI rects measure y from the top of the
    // screen.
    Vector3 mousePosition = new Vector3(Village.gs.touchDragPos.x, Screen.height - Village.gs.touchDragPos.y, 0);
    if (Event.current.type == EventType.Repaint && Village.gs.touchTapUp && ImageRect.Contains(mousePosition) && !ShouldClose)
    {
      Application.OpenURL(LinkURL);
      ShouldClose = true;
    }    
    
    if (ShouldClose)
    {
      Village.gs.delayTouch();     
    }
  }
  
  void Update () {
    if (ShouldClose)
    {
      Close();
    }
  }
  
  void Close()
  {
    if (DisplayedPicture)
    {
      Destroy(DisplayedPicture);
      DisplayedPicture = null;
    }
    Village.changeVillageState(VillageScript.villageStates.playing);    
    Village.gs.delayTouch();
    Village.GridMap_save(false);
    
    Destroy(gameObject);
  }
}
