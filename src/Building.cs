/*
 * Holds building records filled from JSON tokens. A Building carries its descriptive fields, Level
 * snapshots for its initial, current and next level, and a LiveData block of runtime figures.
 * Numeric values are stored as the token's text rather than parsed, and most default to "0".
 * SetLiveData fills stats from a live-data token, SetNextLevelData fills or replaces next_level,
 * and ResetBuilding returns the building to its initial level with no user id, timer, slots or
 * next level.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

//Provides a class for storing a level and accompanying attributes for a building.
public class Level
{
    /// <summary>
    /// Values hold the token text as-is, so a Level that was never filled from data reads as zeros.
    /// </summary>
    public string cost_credits = "0";
    public string cost_tp = "0";
    public string build_time = "0";
    public string satisfaction = "0";
    public string running_cost = "0";
    public string consumption = "0";
    public string efficiency = "0";
    public string pollution = "0";
    public string output = "0";
    public string image_path = "0";
    /// <summary>
    /// upgrade_type and the credit-limit fields default to empty rather than "0".
    /// </summary>
    public string upgrade_type = string.Empty;
    public string capacity = "0";
    public string total_capacity = "0";
    public string discharge_time = "0";
    public string charge_time = "0";
    public string discharge_rate = "0";
    public string charge_rate = "0";
    public string payback = "0";
    public string credits_limit = string.Empty;
    public string credits_limit_formatted = string.Empty;
}

//Provides a class for storing live data for a building.
public class LiveData
{
    public int level = 0;
    /// <summary>
    /// Only SetLiveData sets this to true, so it shows whether stats came from a live-data token.
    /// </summary>
    public bool set = false;
    public string output = "0";
    public string satisfaction = "0";
    public string running_cost = "0";
    public string consumption = "0";
    public string efficiency = "0";
    public string pollution = "0";
    public string payback = "0";
    /// <summary>
    /// SetLiveData does not write the capacity, charge and discharge fields, so they keep their "0"
    /// defaults after that call.
    /// </summary>
    public string capacity = "0";
    public string total_capacity = "0";
    public string discharge_time = "0";
    public string charge_time = "0";
    public string discharge_rate = "0";
    public string charge_rate = "0";
}

//Provides a class which encapsulates a building and all it's attributes.
public class Building
{
    public int buildings_available_id = 0;
    public int user_buildings_id = 0;
    public string slug = string.Empty;
    public int can_be_built = 0;
    public int can_be_upgraded = 0;
    public string slot_class = string.Empty;
    public int num_fields = 1;
    public string title = string.Empty;
    public string headline = string.Empty;
    public string description_basic = string.Empty;
    public string description_help = string.Empty;
    public string description_ingame = string.Empty;
    public string url = string.Empty;
    public string url_title = string.Empty;
    /// <summary>
    /// Both stay null until assigned. After ResetBuilding, current_level refers to the
    /// initial_level object itself, so any edit through it also changes initial_level.
    /// </summary>
    public Level current_level = null;
    public Level next_level = null;
    public Level initial_level = new Level();
    public JToken BuildingInfoSchema = null;
    public LiveData stats = new LiveData();
    public JToken slots = null;
    public int is_passive_building = 0;
    public int field_id = 0;
    public string scheduled_action = string.Empty;
    public int level = 0;
    public bool max_reached = false;
    public string output_unit = string.Empty;
    public string input_unit = string.Empty;
    public string input_type = string.Empty;
    public string shutdown_time = string.Empty;
    public int active = 0;
    public double valid_from = 0;

    // Sets live data from the current objects attributes and the provided data.
    public void SetLiveData(JToken liveData)
    {
        // A missing key makes the indexer return null, and ToString then throws. Non-integer text
        // makes int.Parse throw.
        stats.level = int.Parse(liveData["level"].ToString());
        stats.output = liveData["output"].ToString();
        stats.satisfaction = liveData["satisfaction"].ToString();
        stats.running_cost = liveData["running_cost"].ToString();
        stats.consumption = liveData["consumption"].ToString();
        stats.efficiency = liveData["efficiency"].ToString();
        stats.pollution = liveData["pollution"].ToString();
        // The flag is set last. If an earlier line throws, some stats may already be overwritten
        // while set keeps its old value.
        stats.set = true;
    }

    // Sets next level data for the current object with the provided data.
    public void SetNextLevelData( JToken data)
    {
        if (this.slot_class != "prestige")
        {
            // An existing object is reused, so fields this call does not write keep values from an
            // earlier call.
            if(next_level == null)
                next_level = new Level();
            next_level.cost_credits = data["building_cost"].ToString();
            next_level.cost_tp = data["building_cost_tp"].ToString();
            next_level.build_time = data["building_time"].ToString();
            next_level.satisfaction = data["satisfaction"].ToString();
            next_level.running_cost = data["running_cost"].ToString();
            next_level.consumption = data["consumption"].ToString();
            next_level.output = data["output"].ToString();
            next_level.efficiency = data["efficiency"].ToString();
            next_level.image_path = data["image_path"].ToString();
            // Keeps only the file name without ".png". For example, "img/b/solar_3.png" becomes
            // "solar_3". With no slash, LastIndexOf gives -1, so the whole string is kept.
            next_level.image_path = next_level.image_path.Substring(next_level.image_path.LastIndexOf("/") + 1).Replace(".png", string.Empty);
            next_level.upgrade_type = data["upgrade_type"].ToString();

            // Only the pspp slug reads the storage fields.
            if(this.slug == "pspp")
            {
                next_level.capacity = data["capacity"].ToString();
                next_level.total_capacity = data["total_capacity"].ToString();
                next_level.discharge_time = data["discharge_time"].ToString();
                next_level.charge_time = data["charge_time"].ToString();
                // The charge rate is copied from the capacity key, and the discharge rate from the
                // output key.
                next_level.charge_rate = data["capacity"].ToString();
                next_level.discharge_rate = data["output"].ToString();
            }
        }
        else
        {
            // next_level ends up as the same object as current_level. It is null when
            // current_level is, and changes made through either one show in both.
            next_level = new Level();
            next_level = this.current_level;
        }
    }

    // Resets the current building to its initial level.
    public void ResetBuilding()
    {
        level = 0;
        active = 0;
        valid_from = 0;
        user_buildings_id = 0;
        current_level = initial_level;
        // With next_level cleared, the next non-prestige SetNextLevelData call builds a fresh
        // Level.
        next_level = null;
        slots = null;
    }
}
