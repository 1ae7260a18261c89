using System.Collections.Generic;
using LitJson;

/// <summary>
/// The stations of traditional (speed level) bikes by category, and the one the rider picked. The
/// server sends them as JSON text: {"category": [{"name": I18N key, "level": advised level}, ...], ...}.
/// </summary>
public class BikeStationMan
{
    public Dictionary<string, List<TraditionalStation>> allStations = new Dictionary<string, List<TraditionalStation>>();
    public TraditionalStation currentTraditionStation;

    public void ParseResource(string text)
    {
        allStations.Clear();
        currentTraditionStation = null;
        JsonData data = JsonMapper.ToObject(text);
        foreach (string cat in data.Keys)
        {
            List<TraditionalStation> list = new List<TraditionalStation>();
            for (int i = 0; i < data[cat].Count; i++)
            {
                JsonData item = data[cat][i];
                list.Add(new TraditionalStation { nameKey = (string)item["name"], _catName = cat, level = (int)item["level"] });
            }
            allStations[cat] = list;
        }
    }

    public void SetSelectStation(TraditionalStation station)
    {
        currentTraditionStation = station;
    }
}
