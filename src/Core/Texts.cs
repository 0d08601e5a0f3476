/*
 * Pairs every message with its English and Chinese wording. Callers choose the language on each
 * call, through Pick for plain text or Say for text with holes. Page hands the panel script its
 * labels, keyed by the ids it looks them up under.
 */
using System.Globalization;

namespace CookingHub.Core;

/// <summary>
/// A piece of text with both its languages next to it.
/// </summary>
public readonly record struct Phrase(string En, string Zh)
{
    /// <summary>The words for the player's language.</summary>
    public string Pick(bool isChinese)
    {
        // Returns the raw wording, so any {0} holes it has are left showing.
        return isChinese ? Zh : En;
    }

    /// <summary>The words for the player's language with their holes filled.</summary>
    public string Say(bool isChinese, params object[] args)
    {
        // Invariant formatting makes numbers in the holes read the same on any machine locale. Too
        // few arguments for a phrase's holes makes string.Format throw, and extra arguments are
        // ignored.
        return string.Format(CultureInfo.InvariantCulture, Pick(isChinese), args);
    }
}

/// <summary>
/// Everything the mod says, in English and Chinese.
///
/// <see cref="Loading"/> reads as a state the status panel shows rather than as a failure, so it
/// carries no log hint.
/// </summary>
public static class Texts
{
    /// <summary>
    /// Interpolated into ReadFailed and Failed when those fields are built, pointing at BepInEx's
    /// log file.
    /// </summary>
    private const string Log = "BepInEx/LogOutput.log";

    // --- the home page, reading the kitchen ---

    public static readonly Phrase NoGame = new("Load a game first.", "请先载入游戏。");
    /// <summary>
    /// Away, ReadFailed and Loading are lower-case clauses without a full stop, the form that fits
    /// this hole.
    /// </summary>
    public static readonly Phrase NotReady = new("Can't cook right now: {0}.", "现在无法烹饪：{0}。");
    public static readonly Phrase Away = new("you are away from home", "你不在家中");
    /// <summary>
    /// Unlike Loading, this clause names the log because it reports a real failure.
    /// </summary>
    public static readonly Phrase ReadFailed = new($"your food could not be read, see {Log}", $"无法读取食材，详见 {Log}");
    public static readonly Phrase Loading = new("the recipes are still being read", "菜谱仍在读取中");
    public static readonly Phrase Failed = new($"Cooking Hub failed, see {Log}.", $"Cooking Hub 出错，详见 {Log}。");

    // --- the panel's own actions ---

    public static readonly Phrase NoStove = new("Open a stove's cooking screen first.", "请先打开灶具的烹饪界面。");
    public static readonly Phrase Cooking = new("This stove is already cooking.", "这个灶具正在烹饪。");
    /// <summary>
    /// Shown when a recipe id is not found in the game's own recipe tables.
    /// </summary>
    public static readonly Phrase NoRecipe = new("That recipe is not in the game's tables.", "游戏数据中没有这个菜谱。");
    /// <summary>
    /// Nothing new goes into the pot unless its old food could be put back first.
    /// </summary>
    public static readonly Phrase EmptyRefused = new("The food in the pot could not be put back, so nothing was loaded.", "锅里的食材放不回去，所以没有放入新食材。");

    /// <summary>A second dish beside the one in the pot.</summary>
    public static readonly Phrase AddedDish = new("Added {0} to the pot as one more dish.", "已把{0}作为又一道菜放进锅里。");
    public static readonly Phrase PotFull = new("The pot is full.", "锅已经满了。");
    /// <summary>
    /// {0} is the dish this stove does not take.
    /// </summary>
    public static readonly Phrase StoveRefuses = new("This stove can't cook {0}.", "这个灶具不能做{0}。");
    /// <summary>
    /// The holes are the dish, the slots it needs and the stove's slot count, in that order in both
    /// languages.
    /// </summary>
    public static readonly Phrase TooBig = new("{0} needs {1} slots and this stove has {2}.", "{0}需要 {1} 格，这个灶具只有 {2} 格。");
    /// <summary>
    /// {0} is the dish that lacks fresh food.
    /// </summary>
    public static readonly Phrase NotEnough = new("Not enough fresh food for {0}.", "新鲜食材不够做{0}。");
    public static readonly Phrase Filled = new("The pot is filled for {0}.", "已为{0}放好食材。");

    /// <summary>Some of the pot's food went in before the game stopped taking it; the rest stays put.</summary>
    public static readonly Phrase MovedSome = new("Moved {0} of {1}; the game refused the rest.", "已放入 {0}/{1} 份，其余被游戏拒绝。");
    /// <summary>
    /// {0} names the food that ran out, not a dish.
    /// </summary>
    public static readonly Phrase NoneLeft = new("No fresh {0} left.", "没有新鲜的{0}了。");
    public static readonly Phrase Added = new("Added {0}.", "已加入{0}。");
    public static readonly Phrase MoveRefused = new("The game refused to move that.", "游戏拒绝了这次移动。");
    /// <summary>
    /// Tells the player there was nothing spoiled to replace; Swapped reports the case where there
    /// was.
    /// </summary>
    public static readonly Phrase NothingSpoiled = new("No spoiled {0} in the pot.", "锅里没有变质的{0}。");
    public static readonly Phrase Swapped = new("Swapped the spoiled {0} for fresh.", "已把变质的{0}换成新鲜的。");
    public static readonly Phrase NoFuelStove = new("This stove does not burn fuel.", "这个灶具不用燃料。");
    public static readonly Phrase FuelFull = new("The fuel slots are full.", "燃料格已满。");
    /// <summary>
    /// Topping up repeats the fuel already in the slot, so the first piece has to go in by hand.
    /// </summary>
    public static readonly Phrase FuelByHand = new("Put one fuel in by hand first; topping up adds more of the same.", "请先手动放入一份燃料，补充时会加入同样的燃料。");
    public static readonly Phrase NoFuelLeft = new("No more of this stove's fuel in your bag or storage.", "背包和储物中没有这个灶具用的燃料了。");
    /// <summary>
    /// {0} is the number of fuel pieces that went in.
    /// </summary>
    public static readonly Phrase FuelAdded = new("Added {0} fuel.", "已加入 {0} 份燃料。");
    public static readonly Phrase FuelRefused = new("The game refused the fuel.", "游戏拒绝了这份燃料。");
    public static readonly Phrase NoLast = new("Nothing has been cooked on this stove since the game started.", "本次启动游戏后，这个灶具还没有做过菜。");

    // --- what a finished dish is handed away with, and what stops it being handed away ---
    public static readonly Phrase ToastSource = new("Cooking Hub", "烹饪中心");
    /// <summary>
    /// {0} is the dish and {1} the storage it was put in.
    /// </summary>
    public static readonly Phrase DishStored = new("Put {0} away in {1}.", "已把{0}放进{1}。");
    public static readonly Phrase DishStays = new("{0} stays in the stove: no storage is tagged for it.", "{0}留在灶具里：没有带相应标签的储物。");
    /// <summary>
    /// These DishStays phrases tell apart no tagged storage, one full storage, and every storage
    /// that takes the dish being full; {1} is a storage name.
    /// </summary>
    public static readonly Phrase DishStaysFull = new("{0} stays in the stove: {1} is full.", "{0}留在灶具里：{1}已满。");
    public static readonly Phrase DishStaysAllFull = new("{0} stays in the stove: {1} and every other storage that takes it are full.", "{0}留在灶具里：{1}和其他能放它的储物都满了。");
    /// <summary>
    /// Starts with a space and has no subject, so it reads as a sentence appended to a DishStays
    /// phrase. {0} is a number of seconds.
    /// </summary>
    public static readonly Phrase DishStaysQueue = new(" The stove's queue waits until it is out, and it is tried again every {0} seconds.", "这个灶具的队列要等它取出后才继续，每 {0} 秒会再试一次。");

    // --- the queue: dishes left to cook in a quiet pot ---

    public static readonly Phrase Queued = new("Queued {0}.", "已将{0}加入队列。");
    public static readonly Phrase QueueFull = new("The queue is full.", "队列已满。");
    /// <summary>The food for a dish is held back for queued dishes.</summary>
    public static readonly Phrase SetAside = new("The food for {0} is set aside for queued dishes.", "做{0}的食材已留给排队的菜。");
    /// <summary>
    /// {0} is the dish taken off the queue.
    /// </summary>
    public static readonly Phrase Unqueued = new("Removed {0} from the queue.", "已将{0}移出队列。");
    /// <summary>
    /// QueueCook fills these with the dish names, then the stove name.
    /// </summary>
    public static readonly Phrase QueueStarted = new("Started {0} from the queue on {1}.", "已从队列开始在{1}做{0}。");
    /// <summary>
    /// In English {1} is written before {0}, but the arguments still arrive as names, then stove,
    /// so the stove lands where the sentence needs it.
    /// </summary>
    public static readonly Phrase QueueNotStarted = new("Filled {1} for {0} from the queue, but it did not start. Start it by hand.", "已从队列为{0}在{1}放好食材，但没有开始烹饪。请手动开始。");
    /// <summary>
    /// Filled with the stove name only; QueueCook sends it when the stove has no heat.
    /// </summary>
    public static readonly Phrase QueueNoHeat = new("{0} has dishes queued but no fuel or power.", "{0}有排队的菜，但没有燃料或电力。");
    /// <summary>
    /// Also filled with the stove name only, and sent when NextDishes found no dish it could load.
    /// </summary>
    public static readonly Phrase QueueShort = new("{0} has dishes queued but not enough fresh food for any of them.", "{0}有排队的菜，但新鲜食材不够做其中任何一道。");
    /// <summary>
    /// Used for a pot that is already open: the food went in, but this code does not call Start for
    /// it.
    /// </summary>
    public static readonly Phrase Starting = new("The pot is filled for {0}. Starting it.", "已为{0}放好食材，正在开始烹饪。");

    /// <summary>The game's own storage labels.</summary>
    public static readonly Phrase Bag = new("Bag", "背包");
    /// <summary>
    /// Used beside Bag and Pot as labels for where a piece of food sits.
    /// </summary>
    public static readonly Phrase Storage = new("Storage", "储物");
    public static readonly Phrase Pot = new("Pot", "锅中");

    /// <summary>
    /// The page's own words, keyed by the ids its script looks them up under.
    /// </summary>
    public static readonly IReadOnlyList<(string Key, Phrase Words)> Page = new (string, Phrase)[]
    {
        ("tabPantry", new("Pantry", "食材库存")), ("fAll", new("All", "全部")), ("fLocked", new("Locked", "未解锁")),
        ("sortBy", new("Sort:", "排序：")), ("sNone", new("Default", "默认")), ("sSatiety", new("Satiety", "饱腹")), ("sStamina", new("Stamina", "精力")),
        ("sMorale", new("Morale", "心态")), ("sHealth", new("Fitness", "健康")), ("sVitality", new("Life", "生命")), ("sQuality", new("Quality", "品质")),
        ("anyType", new("any {0}", "任意{0}")), ("pSpoiled", new("{0} spoiled", "{0} 份已变质")), ("pKeeps", new("Keeps", "不会变质")),
        ("pEmpty", new("You have no food to cook with.", "你没有可用于烹饪的食材。")),
        ("hours", new("{0} h", "{0} 小时")), ("days", new("{0} d", "{0} 天")), ("tPerfect", new("Perfect", "完美")), ("tGood", new("Good", "优良")),
        ("tNormal", new("Average", "普通")), ("tFail", new("Failed", "失败")), ("partFresh", new("All ingredients fresh", "食材全部新鲜")),
        ("partRotten", new("Spoiled ingredient", "有变质食材")), ("partSeason1", new("1 seasoning", "1 种调味料")), ("partSeasonN", new("{0} seasonings", "{0} 种调味料")),
        ("partExact", new("Exact recipe", "精确配方")), ("partStove", new("Stove quality", "灶具品质")), ("nSeason", new("Add {0}", "加入{0}")),
        ("nSwap", new("Swap the spoiled {0} for fresh", "把变质的{0}换成新鲜的")), ("nGain", new("about +{0} Perfect", "完美约 +{0}")),
        ("tabBook", new("Recipe Book", "菜谱")), ("tabNow", new("Cook now", "现在能做")), ("searchFood", new("Search dishes or food", "搜索菜品或食材")),
        ("fCanLoad", new("Can load", "可以放入")), ("fNew", new("New", "新菜")), ("missing", new("Missing: {0}", "缺少：{0}")),
        ("load", new("Load", "放入")), ("queue", new("Queue", "排队")), ("unqueue", new("Remove", "移除")), ("tabQueue", new("Queued", "队列")),
        ("waiting", new("waiting", "等待中")), ("queueShortChip", new("short of food", "食材不足")), ("setAside", new("set aside for the queue", "已留给队列")),
        ("queueNote", new("This stove cooks these in order once its dishes are cleared out. The food for each is set aside, so Load and other queues leave it alone. A dish short of food waits while the next one cooks.", "这个灶具里的菜被取走后，会按顺序做这些菜。每道菜的食材都已留好，「放入」和其他队列不会动用。食材不够的菜会等待，先做下一道。")),
        ("queueNone", new("Nothing queued for this stove. Press Queue on a dish to add it; an idle, empty stove starts it right away.", "没有为这个灶具排队的菜。点击菜品的「排队」即可加入；空闲的空灶具会马上开始做。")),
        ("spoiledWord", new("spoiled", "已变质")),
        ("nowNote", new("From your bag and every storage. Food that spoils soonest first.", "来自背包和所有储物。最快变质的食材排在前面。")),
        ("nowNone", new("Nothing this stove can make from your food right now.", "现在你的食材做不了这个灶具能做的菜。")), ("tabUnlearned", new("Not learned", "未学会")),
        ("unlearnedNote", new("Recipes this stove can cook that your recipe book does not show yet. Cooking one teaches it.", "这个灶具能做、但菜谱里还没显示的菜。做过一次就会学会。")),
        ("unlearnedNone", new("This stove has no recipes left to learn.", "这个灶具没有要学的菜谱了。")), ("unlearnedChip", new("not learned", "未学会")),
        ("showsAt", new("cooking level {0}", "烹饪等级 {0}")), ("pantryNote", new("Click a food to put one in this pot from where it is stored.", "点击食材，从存放处放一份到锅里。")),
        ("speed", new("x{0} speed", "{0} 倍速度")), ("quality", new("+{0} quality", "品质 +{0}")),
        ("cookTime", new("Cook time {0}", "烹饪时间 {0}")), ("hm", new("{0}h {1}m", "{0}小时{1}分")), ("mins", new("{0}m", "{0}分")),
        ("repeat", new("Repeat last: {0}", "重做上一道：{0}")), ("topUp", new("Top up from storage ({0})", "从储物补充（{0}）")),
        ("whyLevel", new("Cooking level {0}: rolls {1}-100", "烹饪等级 {0}：掷点 {1}-100")),
    };
}
