/// <summary>
/// Kind of a reward (login gift, achievement, event gift). The value is also the type number the
/// present dialog shows (1 to 9), so names from several versions share a value by meaning.
/// </summary>
public enum AS_LoginGiftType
{
	INVALID = 0,
	NONE = INVALID,
	None = INVALID,
	type_noSet = INVALID,

	MONEY = 1,
	COIN = MONEY,
	Coin = MONEY,
	type_coin = MONEY,

	FRIEND_POINT = 2,
	Point = FRIEND_POINT,
	type_friendPoints = FRIEND_POINT,

	MAGIC_STONE = 3,
	Stone = MAGIC_STONE,
	type_magicStone = MAGIC_STONE,

	// number is the character ID, count the amount.
	CHARACTER = 4,
	CHAR = CHARACTER,
	Card = CHARACTER,
	type_charactor1 = CHARACTER,

	// number is the item ID, count the amount.
	ITEM = 5,
	Item = ITEM,
	type_item = ITEM,

	GACHA_TICKET = 6,
	TICKET = GACHA_TICKET,
	Ticket = GACHA_TICKET,
	STAMINA = GACHA_TICKET,
	type_ticket_1_resurrection = GACHA_TICKET,

	STAMINA_TICKET = 7,
	TICKET_HEAL = STAMINA_TICKET,
	Stamina = STAMINA_TICKET,
	TIME = STAMINA_TICKET,
	type_ticket_2_stamina = STAMINA_TICKET,

	CONTINUE_TICKET = 8,
	TICKET_REALLOAD = CONTINUE_TICKET,
	WarriorCoin = CONTINUE_TICKET,
	CONTINUE = CONTINUE_TICKET,
	type_ticket_3_continue = CONTINUE_TICKET,

	// number is the EX ticket ID, count the amount.
	GACHA_TICKET_EX = 9,
	LOTTERY_TICKET = GACHA_TICKET_EX,
	type_ticket_4_ex = GACHA_TICKET_EX,
}
