/// <summary>
/// Compile-time string constants holding achievement identifiers, one per achievement, so callers
/// refer to an achievement by a readable name instead of its raw ID string.
/// </summary>
public static class GPGSIds
{
    /// <summary>
    /// Achievement ID
    /// </summary>
    public const string achievement_story_harden = "<ACHIEVEMENT_ID_01>";//物语（故事）：热身
    /// <summary>
    /// These are const, so each value is copied into the calling code when that code is compiled;
    /// anything that reads an ID must be rebuilt after the ID changes.
    /// </summary>
    public const string achievement_aladdins_treasure = "<ACHIEVEMENT_ID_02>";//阿拉丁的宝物
    public const string achievement_treasure_card = "<ACHIEVEMENT_ID_03>";//宝物卡
    public const string achievement_princes_white_horse = "<ACHIEVEMENT_ID_04>";//王子的白马
    public const string achievement_dont_panic_magic_lamp_is_with_you = "<ACHIEVEMENT_ID_05>";//不要慌张，神灯与你相伴
    public const string achievement_story_ambition = "<ACHIEVEMENT_ID_06>";//物语（故事）：野心
    public const string achievement_story_sacrifice = "<ACHIEVEMENT_ID_07>";//物语（故事）：牺牲
    public const string achievement_story_dark_side = "<ACHIEVEMENT_ID_08>";//物语（故事）：黑暗的一面
    public const string achievement_star_of_dream = "<ACHIEVEMENT_ID_09>";//梦想之星
    public const string achievement_life_is_like_a_box_of_chocolates = "<ACHIEVEMENT_ID_10>";//人生如同巧克力盒
    public const string achievement_story_greed = "<ACHIEVEMENT_ID_11>";//物语（故事）：贪婪
    public const string achievement_first_time_in_dream_world = "<ACHIEVEMENT_ID_12>";//初次来到梦之国
    public const string achievement_story_aunty = "<ACHIEVEMENT_ID_13>";//物语（故事）：姑母
    public const string achievement_evil_queens_dress = "<ACHIEVEMENT_ID_14>";//恶女王的礼服
    public const string achievement_poisonless_apple = "<ACHIEVEMENT_ID_15>";//无毒的苹果
    public const string achievement_story_soulmate = "<ACHIEVEMENT_ID_16>";//物语（故事）：灵魂伴侣
    public const string achievement_crescent_light = "<ACHIEVEMENT_ID_17>";//半月一样的光
    public const string achievement_mr_rabbits_pocket_watch = "<ACHIEVEMENT_ID_18>";//兔先生的怀表
    public const string achievement_story_wisdom = "<ACHIEVEMENT_ID_19>";//物语（故事）：智慧
    public const string achievement_story_underwater = "<ACHIEVEMENT_ID_20>";//物语（故事）：水底
    public const string achievement_story_guard = "<ACHIEVEMENT_ID_21>";//物语（故事）：警卫
    public const string achievement_knave_of_heartss_sword = "<ACHIEVEMENT_ID_22>";//红桃侍从之剑
    public const string achievement_story_father = "<ACHIEVEMENT_ID_23>";//物语（故事）：父亲
    public const string achievement_magic_mirror_magic_mirror = "<ACHIEVEMENT_ID_24>";//魔镜魔镜
    public const string achievement_story_reality = "<ACHIEVEMENT_ID_25>";//物语（故事）：现实
    public const string achievement_snow_whites_guardian = "<ACHIEVEMENT_ID_26>";//白雪的守护者
    public const string achievement_story_coop = "<ACHIEVEMENT_ID_27>";//物语（故事）：鸡舍
    public const string achievement_story_lies = "<ACHIEVEMENT_ID_28>";//物语（故事）：谎言
    public const string achievement_queens_ribbon = "<ACHIEVEMENT_ID_29>";//女王的缎带
    public const string achievement_where_is_dream_faery = "<ACHIEVEMENT_ID_30>";//梦之精灵在哪呢
    public const string achievement_shining_light = "<ACHIEVEMENT_ID_31>";//闪亮的光
    public const string achievement_apple_garden = "<ACHIEVEMENT_ID_32>";//苹果园
    public const string achievement_witness_the_snow_world = "<ACHIEVEMENT_ID_33>";//见证雪之国
    public const string achievement_aladdins_hat = "<ACHIEVEMENT_ID_34>";//阿拉丁的帽子
    public const string achievement_story_artifice = "<ACHIEVEMENT_ID_35>";//物语（故事）：伎俩
    public const string achievement_alices_collection = "<ACHIEVEMENT_ID_36>";//爱丽丝的收藏
    public const string achievement_alices_wardrobe = "<ACHIEVEMENT_ID_37>";//爱丽丝的衣橱
    public const string achievement_story_occupy = "<ACHIEVEMENT_ID_38>";//物语（故事）：霸占
    public const string achievement_story_karma = "<ACHIEVEMENT_ID_39>";//物语（故事）：业障
    public const string achievement_key_of_the_treasure_card = "<ACHIEVEMENT_ID_40>";//宝物卡的钥匙
    public const string achievement_magic_lamps_owner = "<ACHIEVEMENT_ID_41>";//神灯的主人
    public const string achievement_dwarfs_help_in_secret = "<ACHIEVEMENT_ID_42>";//侏儒们的秘密援助
    public const string achievement_story_governor = "<ACHIEVEMENT_ID_43>";//物语（故事）：(执政官）
    public const string achievement_dwarfs_treasure = "<ACHIEVEMENT_ID_44>";//侏儒的秘宝
    public const string achievement_story_home = "<ACHIEVEMENT_ID_45>";//物语（故事）：家
    public const string achievement_caterpillars_language = "<ACHIEVEMENT_ID_46>";//毛毛虫的语言
    public const string achievement_story_kin_and_pals = "<ACHIEVEMENT_ID_47>";//物语（故事）：亲戚和朋友
    public const string achievement_adventures_in_underground_world = "<ACHIEVEMENT_ID_48>";//地下国的冒险
    public const string achievement_story_race = "<ACHIEVEMENT_ID_49>";//物语（故事）：赛跑
    public const string achievement_phantom_spire = "<ACHIEVEMENT_ID_50>";//幻影尖塔
    public const string achievement_story_numerous = "<ACHIEVEMENT_ID_51>";//物语（故事）：众多
    public const string achievement_jabberwockys_gallop = "<ACHIEVEMENT_ID_52>";//Jabberwocky的盛宴
    public const string achievement_story_adventure = "<ACHIEVEMENT_ID_53>";//物语（故事）：冒险
    public const string achievement_story_accident = "<ACHIEVEMENT_ID_54>";//物语（故事）：事故
    public const string achievement_ruler_of_the_fairy_tale_world = "<ACHIEVEMENT_ID_55>";//童话国王的历史重担
    public const string achievement_story_wish = "<ACHIEVEMENT_ID_56>";//物语（故事）：愿望
    public const string achievement_lamp_gods_treasure = "<ACHIEVEMENT_ID_57>";//神灯之主的宝藏
    public const string achievement_story_rash_boy = "<ACHIEVEMENT_ID_58>";//物语（故事）：莽撞少年
    public const string achievement_story_knowledge = "<ACHIEVEMENT_ID_59>";//物语（故事）：知识
    public const string achievement_magic_lamps_route = "<ACHIEVEMENT_ID_60>";//神灯的路线
    public const string achievement_story_mother = "<ACHIEVEMENT_ID_61>";//物语（故事）：母亲
    public const string achievement_rub_the_magic_lamp = "<ACHIEVEMENT_ID_62>";//擦拭神灯
    public const string achievement_find_the_rabbit_hole = "<ACHIEVEMENT_ID_63>";//找到兔子洞
    public const string achievement_perfectionist = "<ACHIEVEMENT_ID_64>";//完美主义者
    public const string achievement_queen_whites_luxury = "<ACHIEVEMENT_ID_65>";//白女王的奢华
    public const string achievement_story_manners = "<ACHIEVEMENT_ID_66>";//物语（故事）：礼貌
    public const string achievement_an_apple_tree = "<ACHIEVEMENT_ID_67>";//一棵苹果树
    public const string achievement_story_love = "<ACHIEVEMENT_ID_68>";//物语（故事）：爱情
    public const string achievement_story_illusion = "<ACHIEVEMENT_ID_69>";//物语（故事）：幻想
    public const string achievement_apple_forest = "<ACHIEVEMENT_ID_70>";//苹果森林
    public const string achievement_into_the_aladdin_continent = "<ACHIEVEMENT_ID_71>";//阿拉丁的大陆
    public const string achievement_story_truth = "<ACHIEVEMENT_ID_72>";//物语（故事）：真实
    public const string achievement_story_ill_effect = "<ACHIEVEMENT_ID_73>";//物语（故事）：副作用
    public const string achievement_magic_lamps_power = "<ACHIEVEMENT_ID_74>";//神灯的力量
    public const string achievement_story_parliament = "<ACHIEVEMENT_ID_75>";//物语（故事）：议会
    public const string achievement_snow_whites_gallery = "<ACHIEVEMENT_ID_76>";//白雪的画廊
    public const string achievement_story_plot = "<ACHIEVEMENT_ID_77>";//物语（故事）：情节
    public const string achievement_invincible_vorpal_sword = "<ACHIEVEMENT_ID_78>";//无敌的利刃
    public const string achievement_story_shrewdness = "<ACHIEVEMENT_ID_79>";//物语（故事）：精明
    /// <summary>
    /// It carries the same Chinese annotation as achievement_story_greed but is a separate
    /// identifier, so tell the two apart by the constant name.
    /// </summary>
    public const string achievement_story_voracity = "<ACHIEVEMENT_ID_80>";//物语（故事）：贪婪
    public const string achievement_star_light = "<ACHIEVEMENT_ID_81>";//星星的光
    public const string achievement_alice_sisters_smile = "<ACHIEVEMENT_ID_82>";//爱丽丝的姐姐的微笑
    public const string achievement_an_apple = "<ACHIEVEMENT_ID_83>";//一个苹果
    public const string achievement_story_smile = "<ACHIEVEMENT_ID_84>";//物语（故事）：微笑
    public const string achievement_snow_whites_new_dress = "<ACHIEVEMENT_ID_85>";//白雪的新衣服
    public const string achievement_story_family = "<ACHIEVEMENT_ID_86>";//物语（故事）：家庭
    public const string achievement_magic_mirrors_guide = "<ACHIEVEMENT_ID_87>";//魔镜的指引
    public const string achievement_story_sincere = "<ACHIEVEMENT_ID_88>";//物语（故事）：真诚
    public const string achievement_story_caprice = "<ACHIEVEMENT_ID_89>";//物语（故事）：任性
    public const string achievement_story_wit = "<ACHIEVEMENT_ID_90>";//物语（故事）：机智
    public const string achievement_story_lasting = "<ACHIEVEMENT_ID_91>";//物语（故事）：持久的
    public const string achievement_truth_in_mist = "<ACHIEVEMENT_ID_92>";//迷雾中的真相
    public const string achievement_light_of_fairy_tale_world = "<ACHIEVEMENT_ID_93>";//童话国的光
    public const string achievement_story_desire = "<ACHIEVEMENT_ID_94>";//物语（故事）：欲望
}
