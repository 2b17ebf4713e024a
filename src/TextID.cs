/// <summary>
/// Ids of the texts the screens show. They start at 400, clear of the ids the scripts use as
/// numbers (327-332 congratulations, 343/346 the streaming login alert, 387 the analytics key).
/// A CMS text item with the same id replaces the built-in English text.
/// </summary>
public enum TextID
{
	// Share dialog
	FacebookShareBitlyURL = 400,
	FacebookShareImageURL = 401,
	FacebookShareCaption = 402,
	FacebookShareMessage = 403,

	// Parents' question and native dialogs
	dialog_question_title = 410,
	dialog_question_subtitle = 411,
	dialog_cancel_button = 412,
	dialog_submit_button = 413,
	dialog_ok_button = 414,
	alert_qustion_title = 415,
	alert_qustion_msg = 416,

	// Alerts
	global_alert_oops = 420,
	global_alert_no_internet = 421,
	spotify_not_available_title = 422,
	spotify_not_available_msg = 423,
	spotify_premium_only_title = 424,
	spotify_premium_in_doubt_msg = 425,

	// Customise menu
	customise_background = 430,
	customise_character = 431,
	customise_dance = 432,
	customise_song = 433,
	customise_title_label_background = 434,
	customise_title_label_personality = 435,
	customise_title_label_dancestyle = 436,
	customise_title_label_track = 437,

	// End screen
	end_menu_brush = 440,
	end_menu_brushes = 441,
	end_menu_brushes_left = 442,
	end_menu_brushes_left_plural = 443,
	end_menu_prefix = 444,
	end_menu_unlock_almost = 445,
	end_menu_unlock_success = 446,
	end_menu_unlock_thankyou = 447,
	end_menu_unlock_all1 = 448,
	end_menu_unlock_all2 = 449,

	// The maker's name, shown as the artist of downloaded tracks
	drabefen_brand_name = 450,
}
