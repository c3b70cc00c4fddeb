/// <summary>
/// Static class of string constants: thirty-two members prefixed achievement_ and one,
/// leaderboard_freak_list, prefixed leaderboard_. The values are opaque identifiers, so compare or
/// pass them whole rather than building or parsing them. Because they are const, the compiler
/// copies each value into every place that uses it. Code in another assembly therefore keeps the
/// old string until that assembly is rebuilt, and changing a value here does not reach it
/// otherwise. Being static, the class cannot be instantiated or inherited. Members appear in no
/// particular order, and nothing in this class depends on their order or on the values being
/// related to each other.
/// </summary>
public static class GPGSIds
{
    public const string achievement_oops_an_accident = "CgkIvLb4hJwSEAIQEA";
    public const string achievement_no_hobo = "CgkIvLb4hJwSEAIQEw";
    public const string achievement_scrap_metal = "CgkIvLb4hJwSEAIQDA";
    public const string achievement_a_little_wrecking = "CgkIvLb4hJwSEAIQDg";
    public const string achievement_big_freaky_life = "CgkIvLb4hJwSEAIQAw";
    public const string achievement_more_boxes = "CgkIvLb4hJwSEAIQBw";
    public const string achievement_the_freak_way = "CgkIvLb4hJwSEAIQAg";
    public const string achievement_completist = "CgkIvLb4hJwSEAIQCw";
    public const string achievement_treasure_hunter = "CgkIvLb4hJwSEAIQGw";
    public const string achievement_total_wreckage = "CgkIvLb4hJwSEAIQDw";
    public const string achievement_boxes = "CgkIvLb4hJwSEAIQBA";
    public const string achievement_car_enthusiast = "CgkIvLb4hJwSEAIQCg";
    public const string achievement_ill_show_you_a_freak = "CgkIvLb4hJwSEAIQAQ";
    public const string achievement_golden_key = "CgkIvLb4hJwSEAIQCA";
    public const string achievement_lockpicking = "CgkIvLb4hJwSEAIQBQ";
    public const string achievement_genocide = "CgkIvLb4hJwSEAIQEg";
    public const string achievement_adeptus_m = "CgkIvLb4hJwSEAIQGA";
    public const string achievement_it_is_done = "CgkIvLb4hJwSEAIQHw";
    public const string achievement_make_me_rich_again = "CgkIvLb4hJwSEAIQCQ";
    public const string achievement_munchkin = "CgkIvLb4hJwSEAIQGQ";
    public const string leaderboard_freak_list = "CgkIvLb4hJwSEAIQIA";
    public const string achievement_shut_up_and_take_it = "CgkIvLb4hJwSEAIQFQ";
    public const string achievement_collateral_damage = "CgkIvLb4hJwSEAIQEQ";
    public const string achievement_lucky_one = "CgkIvLb4hJwSEAIQGg";
    public const string achievement_scrap_philantropist = "CgkIvLb4hJwSEAIQDQ";
    public const string achievement_participant = "CgkIvLb4hJwSEAIQHA";
    public const string achievement_spend_some_more = "CgkIvLb4hJwSEAIQFA";
    public const string achievement_repairer = "CgkIvLb4hJwSEAIQFw";
    public const string achievement_once_upon_a_freak = "CgkIvLb4hJwSEAIQAA";
    public const string achievement_got_money = "CgkIvLb4hJwSEAIQBg";
    public const string achievement_winner = "CgkIvLb4hJwSEAIQHQ";
    public const string achievement_bank_robber = "CgkIvLb4hJwSEAIQHg";
    public const string achievement_tools = "CgkIvLb4hJwSEAIQFg";
}
