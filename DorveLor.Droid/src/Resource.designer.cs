#pragma warning disable 1591

namespace DorveLor.Droid {
	
	
	/// <summary>
	///  Android resource defininitions.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		public class Layout {
			
			public const int Tabbar = 2131492960;
			
			public const int Toolbar = 2131492961;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public class Style {
			
			public const int splashscreen = 2131820947;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
		
		public class String {
			
			public const int abc_action_bar_home_description = 2131755010;
			
			public const int abc_action_bar_up_description = 2131755011;
			
			public const int abc_action_menu_overflow_description = 2131755012;
			
			public const int abc_action_mode_done = 2131755013;
			
			public const int abc_activity_chooser_view_see_all = 2131755014;
			
			public const int abc_activitychooserview_choose_application = 2131755015;
			
			public const int abc_capital_off = 2131755016;
			
			public const int abc_capital_on = 2131755017;
			
			public const int abc_menu_alt_shortcut_label = 2131755018;
			
			public const int abc_menu_ctrl_shortcut_label = 2131755019;
			
			public const int abc_menu_delete_shortcut_label = 2131755020;
			
			public const int abc_menu_enter_shortcut_label = 2131755021;
			
			public const int abc_menu_function_shortcut_label = 2131755022;
			
			public const int abc_menu_meta_shortcut_label = 2131755023;
			
			public const int abc_menu_shift_shortcut_label = 2131755024;
			
			public const int abc_menu_space_shortcut_label = 2131755025;
			
			public const int abc_menu_sym_shortcut_label = 2131755026;
			
			public const int abc_prepend_shortcut_label = 2131755027;
			
			public const int abc_search_hint = 2131755028;
			
			public const int abc_searchview_description_clear = 2131755029;
			
			public const int abc_searchview_description_query = 2131755030;
			
			public const int abc_searchview_description_search = 2131755031;
			
			public const int abc_searchview_description_submit = 2131755032;
			
			public const int abc_searchview_description_voice = 2131755033;
			
			public const int abc_shareactionprovider_share_with = 2131755034;
			
			public const int abc_shareactionprovider_share_with_application = 2131755035;
			
			public const int abc_toolbar_collapse_description = 2131755036;
			
			public const int abn_amro = 2131755037;
			
			public const int abn_amro_test = 2131755038;
			
			public const int alipay = 2131755039;
			
			public const int amex = 2131755040;
			
			public const int ApplicationName = 2131755008;
			
			public const int app_name = 2131755041;
			
			public const int appbar_scrolling_view_behavior = 2131755042;
			
			public const int appcenter_distribute_dialog_actioned_on_disabled_toast = 2131755043;
			
			public const int appcenter_distribute_download_progress_number_format = 2131755044;
			
			public const int appcenter_distribute_downloading_error = 2131755045;
			
			public const int appcenter_distribute_downloading_mandatory_update = 2131755046;
			
			public const int appcenter_distribute_downloading_update = 2131755047;
			
			public const int appcenter_distribute_downloading_version = 2131755048;
			
			public const int appcenter_distribute_install = 2131755049;
			
			public const int appcenter_distribute_install_ready_message = 2131755050;
			
			public const int appcenter_distribute_install_ready_title = 2131755051;
			
			public const int appcenter_distribute_notification_category = 2131755052;
			
			public const int appcenter_distribute_unknown_sources_dialog_message = 2131755053;
			
			public const int appcenter_distribute_unknown_sources_dialog_settings = 2131755054;
			
			public const int appcenter_distribute_update_dialog_download = 2131755055;
			
			public const int appcenter_distribute_update_dialog_message_mandatory = 2131755056;
			
			public const int appcenter_distribute_update_dialog_message_optional = 2131755057;
			
			public const int appcenter_distribute_update_dialog_postpone = 2131755058;
			
			public const int appcenter_distribute_update_dialog_title = 2131755059;
			
			public const int appcenter_distribute_update_dialog_view_release_notes = 2131755060;
			
			public const int appcenter_distribute_update_failed_dialog_ignore = 2131755061;
			
			public const int appcenter_distribute_update_failed_dialog_message = 2131755062;
			
			public const int appcenter_distribute_update_failed_dialog_reinstall = 2131755063;
			
			public const int appcenter_distribute_update_failed_dialog_title = 2131755064;
			
			public const int asn_bank = 2131755065;
			
			public const int austria = 2131755066;
			
			public const int belgium = 2131755067;
			
			public const int boleto = 2131755068;
			
			public const int bottom_sheet_behavior = 2131755069;
			
			public const int bottomsheet_action_expand_halfway = 2131755070;
			
			public const int bunq_bank = 2131755071;
			
			public const int cartebleue = 2131755072;
			
			public const int character_counter_content_description = 2131755073;
			
			public const int character_counter_overflowed_content_description = 2131755074;
			
			public const int character_counter_pattern = 2131755075;
			
			public const int checkout_auth_confirm_payment = 2131755076;
			
			public const int checkout_choose_card_type = 2131755077;
			
			public const int checkout_error_account_holder_invalid = 2131755078;
			
			public const int checkout_error_bic_bank_code_invalid = 2131755079;
			
			public const int checkout_error_card_holder_invalid = 2131755080;
			
			public const int checkout_error_card_number_invalid = 2131755081;
			
			public const int checkout_error_email_invalid = 2131755082;
			
			public const int checkout_error_expiration_date = 2131755083;
			
			public const int checkout_error_expiration_date_invalid = 2131755084;
			
			public const int checkout_error_iban_account_number_invalid = 2131755085;
			
			public const int checkout_error_iban_invalid = 2131755086;
			
			public const int checkout_error_mobile_phone_number_invalid = 2131755087;
			
			public const int checkout_error_national_identifier_invalid = 2131755088;
			
			public const int checkout_error_security_code_invalid = 2131755089;
			
			public const int checkout_error_security_code_invalid_amex = 2131755090;
			
			public const int checkout_fingerprint_cancel = 2131755091;
			
			public const int checkout_fingerprint_enter_pin = 2131755092;
			
			public const int checkout_fingerprint_not_recognized = 2131755093;
			
			public const int checkout_fingerprint_success = 2131755094;
			
			public const int checkout_fingerprint_touch_sensor = 2131755095;
			
			public const int checkout_helper_bic_bank_code = 2131755096;
			
			public const int checkout_helper_card_holder = 2131755097;
			
			public const int checkout_helper_card_number = 2131755098;
			
			public const int checkout_helper_country_code = 2131755099;
			
			public const int checkout_helper_expiration_date = 2131755100;
			
			public const int checkout_helper_iban = 2131755101;
			
			public const int checkout_helper_iban_account_number = 2131755102;
			
			public const int checkout_helper_national_identifier = 2131755103;
			
			public const int checkout_helper_phone_number = 2131755104;
			
			public const int checkout_helper_security_code = 2131755105;
			
			public const int checkout_helper_security_code_amex = 2131755106;
			
			public const int checkout_layout_hint_card_cvv = 2131755107;
			
			public const int checkout_layout_hint_card_expiration_date = 2131755108;
			
			public const int checkout_layout_hint_card_holder = 2131755109;
			
			public const int checkout_layout_hint_card_number = 2131755110;
			
			public const int checkout_layout_hint_country_code = 2131755111;
			
			public const int checkout_layout_hint_direct_debit_sepa_account_holder = 2131755112;
			
			public const int checkout_layout_hint_direct_debit_sepa_iban = 2131755113;
			
			public const int checkout_layout_hint_email = 2131755114;
			
			public const int checkout_layout_hint_national_identifier = 2131755115;
			
			public const int checkout_layout_hint_phone_number = 2131755116;
			
			public const int checkout_layout_text_accept_mbway_pin = 2131755117;
			
			public const int checkout_layout_text_cards_payment_methods = 2131755118;
			
			public const int checkout_layout_text_finnish = 2131755119;
			
			public const int checkout_layout_text_header_amount = 2131755120;
			
			public const int checkout_layout_text_order_summary = 2131755121;
			
			public const int checkout_layout_text_order_total = 2131755122;
			
			public const int checkout_layout_text_other_payment_methods = 2131755123;
			
			public const int checkout_layout_text_pay = 2131755124;
			
			public const int checkout_layout_text_pay_amount = 2131755125;
			
			public const int checkout_layout_text_pay_with = 2131755126;
			
			public const int checkout_layout_text_payment_info = 2131755127;
			
			public const int checkout_layout_text_push_notification_sent = 2131755128;
			
			public const int checkout_layout_text_register = 2131755129;
			
			public const int checkout_layout_text_select_bank = 2131755130;
			
			public const int checkout_layout_text_select_country = 2131755131;
			
			public const int checkout_layout_text_select_payment_method = 2131755132;
			
			public const int checkout_layout_text_ship_to = 2131755133;
			
			public const int checkout_layout_text_stored_payment_methods = 2131755134;
			
			public const int checkout_layout_text_swedish = 2131755135;
			
			public const int checkout_layout_text_terms_and_conditions = 2131755136;
			
			public const int checkout_layout_text_terms_and_conditions_agreement = 2131755137;
			
			public const int checkout_layout_text_total_amount = 2131755138;
			
			public const int checkout_number_of_installments = 2131755139;
			
			public const int checkout_order_review = 2131755140;
			
			public const int checkout_payment_details = 2131755141;
			
			public const int checkout_processing = 2131755142;
			
			public const int checkout_tokenization_checkbox = 2131755143;
			
			public const int checkout_transaction_run = 2131755144;
			
			public const int chinaunionpay = 2131755145;
			
			public const int chip_text = 2131755146;
			
			public const int clear_text_end_icon_content_description = 2131755147;
			
			public const int common_google_play_services_enable_button = 2131755148;
			
			public const int common_google_play_services_enable_text = 2131755149;
			
			public const int common_google_play_services_enable_title = 2131755150;
			
			public const int common_google_play_services_install_button = 2131755151;
			
			public const int common_google_play_services_install_text = 2131755152;
			
			public const int common_google_play_services_install_title = 2131755153;
			
			public const int common_google_play_services_notification_channel_name = 2131755154;
			
			public const int common_google_play_services_notification_ticker = 2131755155;
			
			public const int common_google_play_services_unknown_issue = 2131755156;
			
			public const int common_google_play_services_unsupported_text = 2131755157;
			
			public const int common_google_play_services_update_button = 2131755158;
			
			public const int common_google_play_services_update_text = 2131755159;
			
			public const int common_google_play_services_update_title = 2131755160;
			
			public const int common_google_play_services_updating_text = 2131755161;
			
			public const int common_google_play_services_wear_update_text = 2131755162;
			
			public const int common_open_on_phone = 2131755163;
			
			public const int common_signin_button_text = 2131755164;
			
			public const int common_signin_button_text_long = 2131755165;
			
			public const int content_description = 2131755166;
			
			public const int copy = 2131755167;
			
			public const int copy_toast_msg = 2131755168;
			
			public const int dankort = 2131755169;
			
			public const int default_web_client_id = 2131755170;
			
			public const int diners = 2131755171;
			
			public const int directdebit_sepa = 2131755172;
			
			public const int discover = 2131755173;
			
			public const int error_icon_content_description = 2131755174;
			
			public const int expand_button_title = 2131755175;
			
			public const int exposed_dropdown_menu_content_description = 2131755176;
			
			public const int fab_transformation_scrim_behavior = 2131755177;
			
			public const int fab_transformation_sheet_behavior = 2131755178;
			
			public const int fallback_menu_item_copy_link = 2131755179;
			
			public const int fallback_menu_item_open_in_browser = 2131755180;
			
			public const int fallback_menu_item_share_link = 2131755181;
			
			public const int fcm_fallback_notification_channel_label = 2131755182;
			
			public const int firebase_database_url = 2131755183;
			
			public const int gcm_defaultSenderId = 2131755184;
			
			public const int germany = 2131755185;
			
			public const int giropay = 2131755186;
			
			public const int google_api_key = 2131755187;
			
			public const int google_app_id = 2131755188;
			
			public const int google_crash_reporting_api_key = 2131755189;
			
			public const int google_storage_bucket = 2131755190;
			
			public const int googlepay = 2131755191;
			
			public const int gpay_content_description = 2131755192;
			
			public const int hello = 2131755193;
			
			public const int Hello = 2131755009;
			
			public const int hide_bottom_view_on_scroll_behavior = 2131755194;
			
			public const int icon_content_description = 2131755195;
			
			public const int ideal = 2131755196;
			
			public const int ikanooi_fi = 2131755197;
			
			public const int ikanooi_no = 2131755198;
			
			public const int ikanooi_se = 2131755199;
			
			public const int ing = 2131755200;
			
			public const int ing_test = 2131755201;
			
			public const int italy = 2131755202;
			
			public const int item_view_role_description = 2131755203;
			
			public const int jcb = 2131755204;
			
			public const int join_button = 2131755205;
			
			public const int join_description = 2131755206;
			
			public const int klarna_installments = 2131755207;
			
			public const int klarna_invoice = 2131755208;
			
			public const int klarna_payments_billpay = 2131755209;
			
			public const int klarna_payments_paylater = 2131755210;
			
			public const int klarna_payments_paynow = 2131755211;
			
			public const int klarna_payments_sliceit = 2131755212;
			
			public const int knab_bank = 2131755213;
			
			public const int library_name = 2131755214;
			
			public const int list_view_default_empty_content = 2131755215;
			
			public const int mada = 2131755216;
			
			public const int maestro = 2131755217;
			
			public const int master = 2131755218;
			
			public const int masterdebit = 2131755219;
			
			public const int masterpass = 2131755220;
			
			public const int material_clock_display_divider = 2131755221;
			
			public const int material_clock_toggle_content_description = 2131755222;
			
			public const int material_hour_selection = 2131755223;
			
			public const int material_hour_suffix = 2131755224;
			
			public const int material_minute_selection = 2131755225;
			
			public const int material_minute_suffix = 2131755226;
			
			public const int material_motion_easing_accelerated = 2131755227;
			
			public const int material_motion_easing_decelerated = 2131755228;
			
			public const int material_motion_easing_emphasized = 2131755229;
			
			public const int material_motion_easing_linear = 2131755230;
			
			public const int material_motion_easing_standard = 2131755231;
			
			public const int material_slider_range_end = 2131755232;
			
			public const int material_slider_range_start = 2131755233;
			
			public const int material_timepicker_am = 2131755234;
			
			public const int material_timepicker_clock_mode_description = 2131755235;
			
			public const int material_timepicker_hour = 2131755236;
			
			public const int material_timepicker_minute = 2131755237;
			
			public const int material_timepicker_pm = 2131755238;
			
			public const int material_timepicker_select_time = 2131755239;
			
			public const int material_timepicker_text_input_mode_description = 2131755240;
			
			public const int mbway = 2131755241;
			
			public const int mpos_abort_button = 2131755242;
			
			public const int mpos_cancel_button = 2131755243;
			
			public const int mpos_continue_button = 2131755244;
			
			public const int mpos_email = 2131755245;
			
			public const int mpos_error_general = 2131755246;
			
			public const int mpos_error_invalid_email = 2131755247;
			
			public const int mpos_ok_button = 2131755248;
			
			public const int mpos_print_receipt_button = 2131755249;
			
			public const int mpos_printing_receipt = 2131755250;
			
			public const int mpos_receipt_sent = 2131755251;
			
			public const int mpos_refund_button = 2131755252;
			
			public const int mpos_retry_button = 2131755253;
			
			public const int mpos_send_button = 2131755254;
			
			public const int mpos_send_receipt_button = 2131755255;
			
			public const int mpos_sending_receipt = 2131755256;
			
			public const int mpos_signature_text = 2131755257;
			
			public const int mpos_status_aborted = 2131755258;
			
			public const int mpos_status_approved = 2131755259;
			
			public const int mpos_status_declined = 2131755260;
			
			public const int mpos_status_error = 2131755261;
			
			public const int mpos_status_inconclusive = 2131755262;
			
			public const int mpos_status_pre_authorized = 2131755263;
			
			public const int mpos_status_refunded = 2131755264;
			
			public const int mpos_status_total = 2131755265;
			
			public const int mpos_status_unknown = 2131755266;
			
			public const int mpos_summary = 2131755267;
			
			public const int mr_button_content_description = 2131755268;
			
			public const int mr_cast_button_connected = 2131755269;
			
			public const int mr_cast_button_connecting = 2131755270;
			
			public const int mr_cast_button_disconnected = 2131755271;
			
			public const int mr_cast_dialog_title_view_placeholder = 2131755272;
			
			public const int mr_chooser_searching = 2131755273;
			
			public const int mr_chooser_title = 2131755274;
			
			public const int mr_controller_album_art = 2131755275;
			
			public const int mr_controller_casting_screen = 2131755276;
			
			public const int mr_controller_close_description = 2131755277;
			
			public const int mr_controller_collapse_group = 2131755278;
			
			public const int mr_controller_disconnect = 2131755279;
			
			public const int mr_controller_expand_group = 2131755280;
			
			public const int mr_controller_no_info_available = 2131755281;
			
			public const int mr_controller_no_media_selected = 2131755282;
			
			public const int mr_controller_pause = 2131755283;
			
			public const int mr_controller_play = 2131755284;
			
			public const int mr_controller_stop = 2131755285;
			
			public const int mr_controller_stop_casting = 2131755286;
			
			public const int mr_controller_volume_slider = 2131755287;
			
			public const int mr_dialog_default_group_name = 2131755288;
			
			public const int mr_dialog_groupable_header = 2131755289;
			
			public const int mr_dialog_transferable_header = 2131755290;
			
			public const int mr_system_route_name = 2131755291;
			
			public const int mr_user_route_category_name = 2131755292;
			
			public const int mtrl_badge_numberless_content_description = 2131755293;
			
			public const int mtrl_chip_close_icon_content_description = 2131755294;
			
			public const int mtrl_exceed_max_badge_number_content_description = 2131755295;
			
			public const int mtrl_exceed_max_badge_number_suffix = 2131755296;
			
			public const int mtrl_picker_a11y_next_month = 2131755297;
			
			public const int mtrl_picker_a11y_prev_month = 2131755298;
			
			public const int mtrl_picker_announce_current_selection = 2131755299;
			
			public const int mtrl_picker_cancel = 2131755300;
			
			public const int mtrl_picker_confirm = 2131755301;
			
			public const int mtrl_picker_date_header_selected = 2131755302;
			
			public const int mtrl_picker_date_header_title = 2131755303;
			
			public const int mtrl_picker_date_header_unselected = 2131755304;
			
			public const int mtrl_picker_day_of_week_column_header = 2131755305;
			
			public const int mtrl_picker_invalid_format = 2131755306;
			
			public const int mtrl_picker_invalid_format_example = 2131755307;
			
			public const int mtrl_picker_invalid_format_use = 2131755308;
			
			public const int mtrl_picker_invalid_range = 2131755309;
			
			public const int mtrl_picker_navigate_to_year_description = 2131755310;
			
			public const int mtrl_picker_out_of_range = 2131755311;
			
			public const int mtrl_picker_range_header_only_end_selected = 2131755312;
			
			public const int mtrl_picker_range_header_only_start_selected = 2131755313;
			
			public const int mtrl_picker_range_header_selected = 2131755314;
			
			public const int mtrl_picker_range_header_title = 2131755315;
			
			public const int mtrl_picker_range_header_unselected = 2131755316;
			
			public const int mtrl_picker_save = 2131755317;
			
			public const int mtrl_picker_text_input_date_hint = 2131755318;
			
			public const int mtrl_picker_text_input_date_range_end_hint = 2131755319;
			
			public const int mtrl_picker_text_input_date_range_start_hint = 2131755320;
			
			public const int mtrl_picker_text_input_day_abbr = 2131755321;
			
			public const int mtrl_picker_text_input_month_abbr = 2131755322;
			
			public const int mtrl_picker_text_input_year_abbr = 2131755323;
			
			public const int mtrl_picker_toggle_to_calendar_input_mode = 2131755324;
			
			public const int mtrl_picker_toggle_to_day_selection = 2131755325;
			
			public const int mtrl_picker_toggle_to_text_input_mode = 2131755326;
			
			public const int mtrl_picker_toggle_to_year_selection = 2131755327;
			
			public const int nav_app_bar_navigate_up_description = 2131755328;
			
			public const int nav_app_bar_open_drawer_description = 2131755329;
			
			public const int netherlands = 2131755330;
			
			public const int not_set = 2131755331;
			
			public const int notification_text = 2131755332;
			
			public const int on_demand_manual_button_busy = 2131755333;
			
			public const int on_demand_manual_button_idle = 2131755334;
			
			public const int overflow_tab_title = 2131755335;
			
			public const int password_toggle_content_description = 2131755336;
			
			public const int path_password_eye = 2131755337;
			
			public const int path_password_eye_mask_strike_through = 2131755338;
			
			public const int path_password_eye_mask_visible = 2131755339;
			
			public const int path_password_strike_through = 2131755340;
			
			public const int paydirekt = 2131755341;
			
			public const int paypal = 2131755342;
			
			public const int paysafecard = 2131755343;
			
			public const int paytrail = 2131755344;
			
			public const int permission_location_rationale = 2131755345;
			
			public const int permissions_not_granted = 2131755346;
			
			public const int pf_karte_direct = 2131755347;
			
			public const int poland = 2131755348;
			
			public const int powered_by = 2131755349;
			
			public const int preference_copied = 2131755350;
			
			public const int profile_prompt = 2131755351;
			
			public const int project_id = 2131755352;
			
			public const int przelewy = 2131755353;
			
			public const int rabobank = 2131755354;
			
			public const int ratenkauf = 2131755355;
			
			public const int rbs_test = 2131755356;
			
			public const int search_menu_title = 2131755357;
			
			public const int settings_bitrate = 2131755358;
			
			public const int settings_framerate = 2131755359;
			
			public const int settings_name = 2131755360;
			
			public const int settings_profile = 2131755361;
			
			public const int settings_resolution = 2131755362;
			
			public const int settings_usemy = 2131755363;
			
			public const int sibs_multibanco = 2131755364;
			
			public const int signature_pad_caption_text = 2131755365;
			
			public const int signature_pad_clear_label_text = 2131755366;
			
			public const int signature_pad_prompt_text = 2131755367;
			
			public const int sns_bank = 2131755368;
			
			public const int sns_regio_bank = 2131755369;
			
			public const int sofortueberweisung = 2131755370;
			
			public const int spain = 2131755371;
			
			public const int splash_greetings = 2131755372;
			
			public const int status_bar_notification_info_overflow = 2131755373;
			
			public const int summary_collapsed_preference_list = 2131755374;
			
			public const int switzerland = 2131755375;
			
			public const int trial_message = 2131755376;
			
			public const int trial_message_caption = 2131755377;
			
			public const int triodos_bank = 2131755378;
			
			public const int trustly = 2131755379;
			
			public const int unionpay = 2131755380;
			
			public const int unionpaysms = 2131755381;
			
			public const int united_kingdom = 2131755382;
			
			public const int v7_preference_off = 2131755383;
			
			public const int v7_preference_on = 2131755384;
			
			public const int van_lanschot_bankiers = 2131755385;
			
			public const int visa = 2131755386;
			
			public const int visadebit = 2131755387;
			
			public const int visaelectron = 2131755388;
			
			public const int wallet_buy_button_place_holder = 2131755389;
			
			public const int yandex = 2131755390;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
	}
}
#pragma warning restore 1591
