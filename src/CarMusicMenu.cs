/*
 * Panel for a car's music track. ShowMenu looks up the track by car index and shows its title and
 * block state. If the track is bought it shows the add/remove controls; otherwise it sets up
 * BuyItemMenu with a gold price. Previewing pauses the shared MusicManager and plays the clip on a
 * local source, and Close stops that source and resumes the shared music.
 */
using UnityEngine;

public class CarMusicMenu : MonoBehaviour
{
    public GameObject AddRemoveGroup;
    public BuyItemMenu BuyItem;
    public tk2dTextMesh SongNameText;
    public AudioSource Source;
    public tk2dUIToggleButton BlockToggle;

    public void ShowMenu(int carIndex)
    {
        var carMusicTable = GameDesignSettings.Instance.MusicDataBase.CarIndexMusicTable;
        // Cars without a music entry return early and leave the panel as it was.
        if (!carMusicTable.ContainsKey(carIndex))
        {
            return;
        }

        var musicInfo = carMusicTable[carIndex];
        BlockToggle.IsOn = SingletonMono<MusicManager>.Instance.MusicBlocked(musicInfo.Clip.name);
        var artistName = LocalizationManager.Instance.GetTextWithoutNbidi(musicInfo.ArtistName);
        var songName = LocalizationManager.Instance.GetTextWithoutNbidi(musicInfo.SongName);
        Utility.SetText(SongNameText, LocalizationManager.Instance.GetLocalizedString(string.Format("{0} - {1}", songName, artistName)), false);
        Source.clip = musicInfo.Clip;

        if(Game.StatsData.CarMusicIsBought(carIndex))
        {
            AddRemoveGroup.SetActive(true);
            BuyItem.gameObject.SetActive(false);
        }
        else
        {
            AddRemoveGroup.SetActive(false);
            BuyItem.gameObject.SetActive(true);
            // Only a gold price is given; the name "Music_C_" plus the index, such as "Music_C_4",
            // maps to the music description key in BuyItemMenu.
            var virtualPrice = new VirtualPrice { ItemName = "Music_C_" + carIndex, SpriteName = "Button_Frame_Fill", GoldPrice = musicInfo.Price};
            BuyItem.SetupMenu(virtualPrice, () =>
                {
                    Game.StatsData.CarMusicsBought[carIndex] = true;
                    Game.SaveUtility.SaveToDisk(false);
                    SingletonMono<MusicManager>.Instance.UpdateAvaialbleMusics();
                    SingletonMono<MusicManager>.Instance.PlayMusic(musicInfo.Clip.name);
                    Singleton<GarageMenu>.Instance.BackToPrevious();
                });
        }
    }

    public void Close()
    {
        SingletonMono<MusicManager>.Instance.UnPause();
        Source.Stop();
    }

    private void OnPlayPress()
    {
        SingletonMono<MusicManager>.Instance.Pause();
        Source.Play();
    }

    private void OnToggleBlockPressed()
    {
        if (BlockToggle.IsOn)
        {
            SingletonMono<MusicManager>.Instance.BlockMusic(Source.clip.name);
        }
        else
        {
            SingletonMono<MusicManager>.Instance.UnBlockMusic(Source.clip.name);
        }

        // Refreshing after either change updates which tracks MusicManager treats as available.
        SingletonMono<MusicManager>.Instance.UpdateAvaialbleMusics();
    }
}
