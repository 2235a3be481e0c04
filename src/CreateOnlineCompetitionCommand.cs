/// <summary>
/// Plain data holder for one online competition between two cars. For each side it holds a car
/// index, a name, and overall, body, wheel, spoiler and material rates, plus a soft crash count and
/// a hard crash flag, and an integer Result. Unlike the command classes, it is neither marked
/// Serializable nor declared in a namespace.
/// </summary>
public class CreateOnlineCompetitionCommand
{
    public CreateOnlineCompetitionCommand()
    {
    }

    public int CarIndex1 { get; set; }

    public string CarName1 { get; set; }

    public int CarIndex2 { get; set; }

    public string CarName2 { get; set; }

    public int CarRate1 { get; set; }

    public int BodyRate1 { get; set; }

    public int WheelRate1 { get; set; }

    public int SpoilerRate1 { get; set; }

    public int MaterialRate1 { get; set; }

    public int CarRate2 { get; set; }

    public int BodyRate2 { get; set; }

    public int WheelRate2 { get; set; }

    public int SpoilerRate2 { get; set; }

    public int MaterialRate2 { get; set; }

    public int SoftCrash1 { get; set; }

    public int SoftCrash2 { get; set; }

    public bool HardCrash1 { get; set; }

    public bool HardCrash2 { get; set; }

    public int Result { get; set; }
}
