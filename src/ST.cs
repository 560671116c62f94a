/*
 * Holds the app's display text as public static string fields, read as ST.FieldName. None of them
 * is const or readonly, so an assignment anywhere replaces the text for every later read. The
 * prefix before the underscore groups fields by screen or feature, such as About_, Store_,
 * Tutorial_ and questN_. Not every value is a whole sentence: Confirm fields ending in 1 and 2
 * wrap a name placed between them, values that open with a space or apostrophe are suffixes, and
 * values containing {0} or {1} are composite format strings for string.Format.
 */
using UnityEngine;

[System.Serializable]
public class ST
{
	/// <summary>
	/// Plain name text. Other fields spell the same name inside their own literals instead of
	/// reading AppName, so changing this value leaves those messages as they are.
	/// </summary>
	public static string 		AppName = "BookAnd";
	/// <summary>
	/// Each About_ label pairs with a value of the same stem plus _Link, such as About_Homepage
	/// with About_Homepage_Link. Edit both halves of a pair together so the label keeps describing
	/// its target.
	/// </summary>
	public static string 		About_Homepage = "BookAnd Homepage";
	public static string 		About_Manual = "User Manual";
	public static string 		About_Email = "Send Feedback";
	public static string 		About_Homepage_Link = "http://bookstore-app.example/";
	public static string 		About_Manual_Link = "http://bookstore-app.example/manual/";
	/// <summary>
	/// Unlike the web links around it, this holds a bare mail address with no scheme, so opening it
	/// through a URI API needs a mailto: prefix added first.
	/// </summary>
	public static string 		About_Email_Link = "contact@bookstore-app.example";
	public static string 		About_Facebook_Link = "http://facebook.com/BookAnd";
	public static string 		About_Copyright = "(c) 2012 ZalroTo Software, Ltd";
	public static string 		About_AllRights = "All rights reserved.";
	public static string 		About_ShowTips = "Show on-screen guide";
	public static string 		About_VisitFanPage = "Visit our fan page";

	public static string 		Forgot_Password =  "Enter user account Email to reset password : ";
	public static string 		Reset_Password = "An email has been sent. Please check your Email to retrieve your new password.";
	public static string 		Reset_Password_Fail = "Error : There were some problems trying to reset your password. Please try again.";

	/// <summary>
	/// Welcome_NewStore2 is a complete message on its own, not the second half of a fragment pair
	/// like Store_DeleteBookConfirm1 and 2. Its trailing digit only marks it as the second welcome
	/// text.
	/// </summary>
	public static string 		Welcome_NewStore =  "Welcome to BookAnd! Your first step to creating your very own dream bookstore." ;
	public static string 		Welcome_NameYourStore =  "Please Name Your Bookstore";
	public static string 		Welcome_NewStore2 = "Great! Now you are ready to fill your store with the books you love. Use the guidelines on the screen, and check out the About page in the settings menu for more information.";

	public static string 		Book_AddSuggestedBook =  "Would you like to add the suggested book to this selection?";
	/// <summary>
	/// The \n splits the prompt into two lines: the first states the ownership rule and the second
	/// asks the question.
	/// </summary>
	public static string 		Book_AddToMyList = "You must own this book to reference review.\nPick this book along with the review?";
	public static string 		Book_AddToMyListSuccess = "Successfully added book to your list.";
	public static string 		Book_AddToMyListFail = "Error : Failed to add book to your list.\nPlease try again later.";
	/// <summary>
	/// Shortage messages say money here and in AddBook_NoMoney and Review_ReferenceNoMoney, while
	/// the Itemshop_ and Money_ texts say coins. A wording change to the currency has to visit
	/// every one of these fields.
	/// </summary>
	public static string 		Book_AddToMyListNoMoney = "Not enough money to add this book to your list.";
	
	public static string 		Book_AlreadyLiked = "You already liked this review";

	/// <summary>
	/// Header for a choice among the three labels below: Book_PickBook, Book_PickReview and
	/// Book_PickCover. Book_PickCover holds the same text as Settings_Menu3DCover, but they are
	/// separate fields, so editing one does not change the other.
	/// </summary>
	public static string 		Book_PickBookOptions =  "Select the items you wish to add to your store";
	public static string 		Book_PickBook = "Book";
	public static string 		Book_PickReview = "Review";
	public static string 		Book_PickCover = "3D Cover";
	public static string 		Book_UntitledReview = "Untitled Review";
	/// <summary>
	/// Book_ReviewBy and Book_SuggestedBy end without a space, whereas Review_NoReviewDesc ends in
	/// by followed by a space. Code joining a name to either of these two must add its own
	/// separator, for example Reviewed by + a space + the name.
	/// </summary>
	public static string 		Book_ReviewBy = "Reviewed by";
	public static string 		Book_SuggestedBy = "Suggested by";
	public static string 		Book_RemoveSuggestion = "Remove this suggestion from your suggestions list?";
	public static string 		Book_RemoveSuggestionFail = "There were some problems removing the suggested book. Please try again later.";
	public static string 		Book_SuggestedAlreadyInList = "The suggested book is already in your books list";

	/// <summary>
	/// Six filter labels for a search. Book_Search_All is the bare word All, which differs from the
	/// tray label Store_BookTrayAllSelection (-- All --), so code that matches on text must compare
	/// against the right field.
	/// </summary>
	public static string		Book_Search_All = "All";
	public static string		Book_Search_StoreName = "Store Name";
	public static string		Book_Search_StoreTag = "Store Tag";
	public static string		Book_Search_UserName = "User Name";
	public static string		Book_Search_Email = "User Email";
	public static string		Book_Search_Interests = "User Interest";

	public static string 		BookCover_ReferenceSuccess = "Successfully added the book cover";
	public static string 		BookCover_ReferenceFail = "Error: There were some problems adding this book cover. \nPlease try again later.";
	public static string 		Review_ReferenceReview = "Reference this review and add it to your book review collection?";
	public static string 		Review_ReferenceSuccess = "Successfully Referenced the Book Review";
	public static string 		Review_ReferenceFail = "Error : There were some problems referencing this review.\nPlease try again later.";
	public static string 		Review_ReferenceNoMoney = "Not enough money to reference this review.";
	/// <summary>
	/// Review_NoReviewTitle is all capitals. Review_NoReviewDesc ends in by plus a space so an
	/// author name can follow: with the name Reader it reads A review for this book has not yet
	/// been written by Reader. Notification_NoReview holds the same sentence already closed with a
	/// period and no name.
	/// </summary>
	public static string 		Review_NoReviewTitle = "NO REVIEW";
	public static string 		Review_NoReviewDesc = "A review for this book has not yet been written by ";
	public static string 		Review_NoComments = "There are no comments on this review.";
	public static string 		Review_WriteCommentPH = "Write a comment ...";
	/// <summary>
	/// Guest-mode texts are spread across sections: this one, Profile_CannotPostOnGuestBook and
	/// Store_ReturnConfirm_Guest, with StoreVisit_DefaultName as the default visitor name.
	/// </summary>
	public static string 		Review_CannotComment = "You cannot write a comment in guest mode";
	public static string 		Review_DeleteCommentConfirm = "Delete this comment?";
	public static string 		ReviewList_NoReviews = "No Reviews Found";

	public static string		Bookshelf_EmptyShelfDesc = "This is an empty bookshelf.";
	/// <summary>
	/// Placeholder texts are wrapped in -- markers. The 200-character limit in
	/// Bookshelf_SuggestionMessage, like the 20 and 80 limits in later texts, is only wording:
	/// nothing here enforces it, so changing the number does not change any length check.
	/// </summary>
	public static string 		Bookshelf_InfoTitlePH = "-- Enter Selection Title --";
	public static string 		Bookshelf_InfoDescPH = "-- Enter Selection Description --";
	public static string		Bookshelf_SuggestionMessage =  "-- Enter Message (Max. 200 chars) --";
	public static string		Bookshelf_ChangeNotAllowed =  "You may not change the selection of your main bookshelf.";
	public static string		Bookshelf_AssignSelection = "Assign Selection";
	public static string		Bookshelf_CannotChangeTitle =  "The title of \"My All-Time Bests\" selection is not editable"  ;
	public static string 		Bookshelf_SuggestionError = "There were some problems trying to add a book suggestion. Please try again.";
	public static string 		Bookshelf_AlreadySuggested = "You have already suggested a book for this selection.";
	/// <summary>
	/// Ends in because with no trailing space or punctuation, so whatever text completes the
	/// sentence has to bring its own leading space.
	/// </summary>
	public static string 		Bookshelf_ISuggestBook = "I think this book belongs in this selection, because";
	public static string 		Bookshelf_DragSuggestBook = "Drag Book here\nfrom your selection";

	/// <summary>
	/// The identifiers spell Favorate while the texts say Favorites, and Profile_AddFavorateConfirm
	/// and Tutorial_IconFavorate use the same spelling, so search for both spellings when locating
	/// these fields. This value ends in three newlines, leaving blank lines after the prompt.
	/// </summary>
	public static string		Favorate_SearchUser =  "Search stores by store name, user screenname, or email : \n\n\n";
	public static string		Favorate_TabLabelFavorate =  "Favorites";
	public static string		Favorate_TabLabelSearch =  "Search";
	public static string		Favorate_TabLabelPopular =  "Popular Stores";
	public static string		Favorate_StoreWithoutName =  "Unknown Store";
	/// <summary>
	/// Opens with a space because it is a suffix. After the Favorites tab label it gives Favorites
	/// list is Empty., and after Popular Stores it gives Popular Stores list is Empty.
	/// </summary>
	public static string		Favorate_ListEmpty =  " list is Empty.";
	public static string		Favorate_SearchNoResult =  "No stores were found.";

	public static string		Store_ItemWithoutName =  "Unknown Item";
	public static string		Store_ReturnConfirm =  "Return to your own store?"  ;
	public static string		Store_ReturnConfirm_Guest =  "Return back to the store menu?"  ;
	public static string		Store_QuitApplicationConfirm = "Quit the application?";
	/// <summary>
	/// Confirm1 and Confirm2 wrap the item name. Delete plus a space, then a title such as Poems,
	/// then the Confirm2 text gives Delete Poems from your booklist? with the note on a second
	/// line. The book and selection pairs share the same Confirm1 text but are separate fields, and
	/// each Confirm2 carries its own leading space and \n.
	/// </summary>
	public static string		Store_DeleteBookConfirm1 =  "Delete " ;
	public static string		Store_DeleteBookConfirm2 =  " from your booklist?\n(This book will be removed from all your selections/bookshelves.)" ;
	public static string		Store_DeleteSelectionConfirm1 =  "Delete "  ;
	public static string		Store_DeleteSelectionConfirm2 =  " from your selections?\n(Bookshelves with this selection will become empty.)" ;
	public static string		Store_BookTrayAllSelection =  "-- All --" ;
	public static string		Store_BookTrayNoSelection =  "-- No Selection --" ;
	public static string		Store_SelectionTitleEmpty =  "Untitled";
	/// <summary>
	/// Another wrap pair: LeaveStoreConfirm1 ends with a space and LeaveStoreConfirm2 starts with
	/// one. With a store name of Corner, the joined text reads You are about to leave this store to
	/// visit Corner store.
	/// </summary>
	public static string		Store_LeaveStoreConfirm1 =  "You are about to leave this store to visit ";
	public static string		Store_LeaveStoreConfirm2 =  " store.";
	public static string		Store_StoreNotExist =  "Oops! Looks like this store has been deleted.";
	public static string		Store_BookTraySortBy =  "Sort By";
	/// <summary>
	/// The title, author and date sort labels keep a trailing space, but
	/// Store_BookTraySortByDisplay does not. Any comparison against a label's text must include
	/// that space, and the FavList_ labels below follow the same pattern.
	/// </summary>
	public static string		Store_BookTraySortByTitle =  "Title ";
	public static string		Store_BookTraySortByAuthor =  "Author " ;
	public static string		Store_BookTraySortByDate =  "Date Added " ;
	public static string		Store_BookTraySortByDisplay =  "Order in Bookshelf";
	public static string		FavList_SortByDate =  "Date Added " ;
	public static string		FavList_SortByStoreName =  "Store Name ";
	public static string		FavList_SortByUserName =  "User Name " ;

	/// <summary>
	/// The social menu labels are lower case, and Settings_MenuFacebook starts with a space that
	/// Settings_MenuTwitter lacks. The space is part of the value.
	/// </summary>
	public static string		Settings_MenuTwitter =  "twitter" ;
	public static string		Settings_MenuFacebook =  " facebook" ;
	public static string		Settings_MenuSwitchTheme =  "Change Store Theme";
	/// <summary>
	/// The field name says ChangeAccount but the text is Logout. Settings_LogoutConfirm is the
	/// matching confirmation prompt.
	/// </summary>
	public static string		Settings_MenuChangeAccount =  "Logout"  ;
	public static string		Settings_MenuAbout =  "About";
	public static string		Settings_Menu3DCover =  "3D Cover";
	public static string		Settings_SectionShare =  "Share Screenshot";
	public static string		Settings_LogoutConfirm =  "Logout from this account?";


	public static string		Tutorial_ShowTips =  "Show tips on application startup";
	public static string		Tutorial_HideTips =  "Hide Tips";
	public static string		Tutorial_IconFavorate =  "Search/Explore other stores";
	public static string		Tutorial_IconNotifications = "Notifications / Quests";
	public static string		Tutorial_IconBookSearch =  "Search New Book";
	public static string		Tutorial_IconSwitchMode =  "Switch View Mode";
	public static string		Tutorial_IconEditStore =  "Edit Store";
	public static string		Tutorial_IconSettings =  "Settings";
	public static string		Tutorial_IconBookTray =  "My Books Tray";
	public static string		Tutorial_IconFavoriteTray =  "My Favorite Stores";
	/// <summary>
	/// Tutorial action texts carry their own line breaks. Tutorial_ActionTapAndSwipe uses three
	/// newlines to leave two empty lines between its tap and flick instructions, so any label sized
	/// for these texts has to allow for every line.
	/// </summary>
	public static string		Tutorial_ActionTapBirdsEye =  "Tap on bookshelf\nto view books in shelf.";
	public static string		Tutorial_ActionTapAndSwipe =  "Tap on book to view details\n\n\nFlick left/right\nto navigate through bookshelves.";
	public static string		Tutorial_StoreInfoButton = "View Store Information";
	public static string		Tutorial_ShelfInfoButton = "View Bookshelf Information";
	public static string		Tutorial_IconItemShop =  "Use the item shop to\npurchase new items.";
	public static string		Tutorial_ActionTapAndHoldItem =  "Tap & Hold on item,\nthen drag onto store.";
	public static string		Tutorial_FinishStoreEdit =  "Finish Editing your store";
	public static string		Tutorial_IconSearchStore =  "Explore other stores to add to your favorite list";
	public static string		Tutorial_IconSearchBooks =  "Search books to add to your list";
	public static string		Tutorial_ActionTapToEdit =  "Tap on bookshelf\nto add/remove books";
	public static string		Tutorial_IconChooseSelection =  "Choose Selection";
	public static string		Tutorial_IconManageSelection =  "Add/Edit Selections";
	public static string		Tutorial_IconSort = "Sort Books";
	public static string		Tutorial_IconCloseTray = "Close My Books Tray";
	public static string		Tutorial_IconSwitchBack =  "Switch back to top view mode";
	public static string		Tutorial_ActionTapAndHoldBook =  "Tap on book cover to view details.\nTap & Hold on book cover to drag.";
	public static string		Tutorial_ActionDragBookToSelection = "Drag book here to\nadd to Selections";
	/// <summary>
	/// Escaped quotes put All in quotation marks. The four \n give five lines, including an empty
	/// one between the removal rule and the note on All.
	/// </summary>
	public static string		Tutorial_ActionDragBookToTrash = "Drag book here to remove\nfrom current Selection.\n\nRemoving from \"All\" will\ndelete the book from your list.";
	public static string		Tutorial_ActionDragBookGeneral = "Drag book to a slot to add to shelf.\nDrag book to tray to remove from shelf.";

	public static string 		Notification_BookInfoLoadError = "Oops! There was an error retrieving \ninfo about this book. The book may\nhave been deleted by the owner.";
	public static string 		Notification_Tab = "Notifications";
	public static string 		Notification_NoReview = "A review for this book has not yet been written.";

	public static string 		Quest_Tab = "Quests";

	public static string 		Edit_AddItemFail = "Oops! There was an error adding the object to the store.";

	/// <summary>
	/// Profile_Title and Profile_StoreInformation hold identical text in separate fields, so
	/// editing one does not update the other.
	/// </summary>
	public static string 		Profile_Title = "Store Information";
	public static string 		Profile_AboutPage = "About";
	public static string 		Profile_GuestBook = "GuestBook";
	public static string 		Profile_VisitStore = "Visit Store";
	public static string 		Profile_AddFavorite = "Favorite";
	public static string 		Profile_RmvFavorite = "Unfavorite";
	public static string 		Profile_SalesReport = "My Sales";
	public static string 		Profile_StoreInformation =  "Store Information";
	public static string 		Profile_AddFavorateConfirm =  "Add this store to your favorites?";
	public static string 		Profile_RmvFavorateConfirm =  "Remove this store from your favorites?";
	public static string 		Profile_Interests = "I like ... ";
	/// <summary>
	/// Fallback name that can combine with the suffix placeholders below: Anonymous + 's Store
	/// gives Anonymous's Store, and with Profile_StoreDescPH it gives Anonymous's Dream Bookstore.
	/// </summary>
	public static string 		Profile_NoScreenName =  "Anonymous";
	public static string 		Profile_StoreNamePH =  "'s Store";
	public static string 		Profile_StoreDescPH =  "'s Dream Bookstore";
	public static string 		Profile_ErrorUpload = "Failed to upload new profile picture.";
	/// <summary>
	/// States a 20-character limit, as StoreVisit_EnterName does. Both numbers are text only, so
	/// keep them equal to whatever limit is actually checked.
	/// </summary>
	public static string 		Profile_ScreennameTooLong = "Your screenname is too long. (Max 20 chars)";
	public static string 		Profile_CannotPostOnGuestBook = "You cannot sign a guestbook while in guest mode.";
	public static string 		Profile_GuestbookFail = "Failed to write on guestbook. Please try again.";
	public static string 		Profile_PrivateStoreVisit = "This store is currently not available for you to visit.";

	public static string 		System_SessionInvalid = "Your session is not valid (Maybe you logged in from another device). Please log in again.";
	public static string 		System_NetworkUnavailable = "Network is unavailable. The application will suspend until network is available again.";

	public static string		Login_IDPWError = "The email/password you entered are not matching with our records. Please check your credentials and try again.";
	public static string		Login_VerifyEmail = "This account needs to be verified. Please check your email for the verification instructions.";
	public static string		Login_UnknownError = "Unknown Server Error.\nPlease try again later.";
	public static string		Login_NetworkUnavailable = "Cannot connect to server.\nPlease check your network connectivity and try again";

	public static string 		StoreSel_Title = "Choose Your Bookstore";
	public static string 		StoreSel_Desc =  "Select Your Bookstore type below: \n(You may change your store theme later)";
	/// <summary>
	/// Templates are numbered 1 to 4, each a Title and Desc pair. Nothing in this class collects
	/// them, so a fifth template means adding both a Template5Title and a Template5Desc field.
	/// </summary>
	public static string 		StoreSel_Template1Title = "Memory Lane";
	public static string 		StoreSel_Template1Desc = "Do you remember the bookstore at 84, Charing Cross Road?";
	public static string 		StoreSel_Template2Title = "Private Collection";
	public static string 		StoreSel_Template2Desc = "Invite your friends to your library. To you, book is another word for relaxation.";
	public static string 		StoreSel_Template3Title = "City Life";
	public static string 		StoreSel_Template3Desc = "You're always tempted to look inside the streetside bookstore on your commute. Now, it's your turn to tempt others.";
	public static string 		StoreSel_Template4Title = "Booksquare";
	public static string 		StoreSel_Template4Desc = "This is a safe haven for bookaholics in the world of shopaholics.";
	public static string 		StoreSel_ChangeConfirm = "Change your store theme?\n (Your current store objects will be removed.)";


	public static string 		StoreVisit_Title = "Choose a Bookstore to visit";
	public static string 		StoreVisit_Popular = "Popular";
	public static string 		StoreVisit_Recent = "Recently Visited";
	/// <summary>
	/// Newlines put two blank lines before the prompt and four line breaks between Visit as ... and
	/// the limit note. These line breaks are part of the text itself.
	/// </summary>
	public static string 		StoreVisit_EnterName = "\n\nVisit as ... \n\n\n\n(Max. 20 chars)";
	public static string 		StoreVisit_DefaultName = "Guest User";

	/// <summary>
	/// Wrap pair for store objects: Object_RemoveConfirm1 + object name + Object_RemoveConfirm2.
	/// Object_RemoveWarning is a full sentence of its own, not a third fragment.
	/// </summary>
	public static string		Object_RemoveConfirm1 =  "Do you really want to remove ";
	public static string		Object_RemoveConfirm2 =  " from your store?";
	public static string		Object_RemoveWarning =  "Warning : This is the store's main bookshelf.";

	public static string 		Search_Searching =  "Searching...";
	public static string 		Search_NotFound =  "No books found.";
	public static string 		Search_Loading =  "Loading ... ";
	public static string 		Search_Error =  "Oops! Failed to complete this search query.";
	public static string 		Search_AddToSelection = "Add To Selection";
	public static string 		Search_Title = "BookSearch";

	/// <summary>
	/// Money_ texts are composite format strings: {0} is the coin amount and {1}, where present, is
	/// a count or name. string.Format(ST.Money_ConsecutiveDays, 50, 3) gives ...earned 50 coins for
	/// logging in for 3 consecutive days. Passing fewer arguments than the highest index needs
	/// makes string.Format throw FormatException, so Money_ConsecutiveDays and Money_Quest need two
	/// arguments and the others one.
	/// </summary>
	public static string 		Money_ConsecutiveDays = "Congratulations! You have earned {0} coins for logging in for {1} consecutive days.";
	public static string 		Money_AddFavorite = "Congratulations! You have earned {0} coins for adding a store to your favorite list.";
	public static string 		Money_Facebook = "Congratulations! You have earned {0} coins for posting onto Facebook today.";
	public static string 		Money_Twitter = "Congratulations! You have earned {0} coins for posting onto Twitter today.";
	/// <summary>
	/// {1} takes the quest name, so a quest title field fits: string.Format(ST.Money_Quest, 30,
	/// ST.quest2_title) gives ...earned 30 coins for completing Decorate your Store.
	/// </summary>
	public static string 		Money_Quest = "Congratulations! You have earned {0} coins for completing {1}.";

	public static string 		Itemshop_Title = "Item Shop";
	/// <summary>
	/// Itemshop_MoreCoins1 to 5 form one block read in order: a heading, three bullet lines that
	/// start with a space and an asterisk, and a closing line.
	/// </summary>
	public static string 		Itemshop_MoreCoins1 = "How to earn coins in BookAnd :";
	public static string 		Itemshop_MoreCoins2 = " * Coins are rewarded to users who use BookAnd daily for 2+ consecutive days.";
	public static string 		Itemshop_MoreCoins3 = " * Coins are rewarded daily to users who share screenshots to Facebook, Twitter.";
	public static string 		Itemshop_MoreCoins4 = " * Coins are rewarded everytime a user adds another store to his/her favorites list.";
	public static string 		Itemshop_MoreCoins5 = "More ways to earn coins are coming with future updates!";
	public static string 		Itemshop_PriceTag = "Item Price :";
	public static string 		Itemshop_SizeTag = "Item Size :";
	public static string 		Itemshop_Remaining = "Remaining Coins :";
	public static string 		Itemshop_NotEnough = "Not enough coins..";
	public static string 		Itemshop_ComingSoon = "Coming Soon...";
	public static string 		Itemshop_PurchaseSuccess = "Item successfully purchased!";
	public static string 		Itemshop_FailedToPurchaseItem = "Oops! There was a problem while trying to purchase this item. Please try again later.";

	public static string		SNSNotAllowed =  "Sharing screenshot is not allowed in evaluation version.";
	public static string		SNS_TwitterAuthError =  "Failed to authenticate your Twitter account. Please try again.";
	public static string		Screenshot_Posting =  "Posting...";
	public static string		Screenshot_Error =  "Oops! Failed to post message. Please try again later.";
	
	public static string		Selection_NewSelection =  "New Selection";
	public static string		Selection_LikeAlreadyExist =  "You have already liked this selection before.";
	public static string		Selection_LikeFail =  "Failed to like this selection. Please try again later.";

	public static string		Guestbook_Delete_Confirm =  "Do you really want to delete this message?";
	public static string		Guestbook_Delete_Pending =  "Deleting message. Please wait...";
	public static string		Guestbook_Delete_Error =  "Cannot delete message for unknown reason. Please try later.";

	public static string		Stat_Num_Selections =  "Number of selections in this store";
	public static string		Stat_Num_Books =  "Number of books in this store";
	public static string		Stat_Num_Visitors =  "Total visitors";
	public static string		Stat_Num_Followers =  "Number of BookAnders who has favorited this store";
	/// <summary>
	/// The _User variants, Stat_Num_Reviews and Stat_Num_Followings take a name as {0}. With
	/// Reader, Stat_Num_Books_User formats to Number of Reader's books. The first four Stat_ texts
	/// take no argument.
	/// </summary>
	public static string		Stat_Num_Selections_User =  "Number of {0}'s selections";
	public static string		Stat_Num_Books_User =  "Number of {0}'s books";
	public static string		Stat_Num_Reviews =  "Number of reviews {0} wrote" ;
	public static string		Stat_Num_Followings =  "Number of stores {0} has favorited";
	
	/// <summary>
	/// Three lines split by \n. The second line holds two gestures separated by two spaces rather
	/// than by a line break.
	/// </summary>
	public static string		CoverInstruction =  "- Tap : Start/Stop Auto-Rotate\n- Pan : Rotate book  - Pinch : Zoom in/out\n- Tap & Hold + Drag : Move camera position";

	/// <summary>
	/// {0} takes the minimum version text, and the \n separates the rule from the request to
	/// update.
	/// </summary>
	public static string		UpgradeRequired =  "You are using older version of BookAnd. To provide optimized user experiences, only BookAnd application of version {0} or higher is allowed to access server.\nPlease update your BookAnd application, and try again.";

	// Provide feature descriptions only when the update provides new features.
	public static string 		v1_8_feature1 = "Read Free Ebooks";
	public static string 		v1_8_feature1_desc = "From v1.8, you can add some 'readable' books(mostly classics) in your store so that you and all visitors can share the joy of reading on site. You can find 'readable' books while searching books(denoted by an open book icon on book cover), or visit 'Ebook Library' store to choose from assorted readable books.";
	public static string 		v1_8_feature2 = "Find More Reviews";
	public static string 		v1_8_feature2_desc = "When you love a book, you may want to hear what others talk about that book. We added 'More Reviews' tab at the bottom of reviews tab, so that you can find reviews for the book written by other users.";

	// Quests
	public static string 		Quest_Completed = "This quest has been completed";
	public static string 		Quest_Objectives = "OBJECTIVES";
	/// <summary>
	/// Ends in a colon and a space so the reward value can follow directly. Quest_Objectives above
	/// is all capitals.
	/// </summary>
	public static string 		Quest_Reward = "Reward : ";
	public static string 		Quest_FirstTime = "Tips : You may check the status of your quest by pressing on the notifications/quest icon above.";

	/// <summary>
	/// Each quest is a block of questN_title, questN_description and questN_objective fields
	/// numbered from 1 without gaps. Counts differ per quest: quests 1 and 4 have three objectives,
	/// quest 2 has five, quests 3, 5, 6, 7 and 8 have four, quest 9 has one and quest 10 has seven.
	/// Nothing in this class lists them, so a new objective is only a new field.
	/// </summary>
	public static string		quest1_title = "Using Library";
	public static string		quest1_description = "Welcome to BookAnd. You've just created your bookstore space. To fill up this space, you need books to display. Let's visit the library, and add some books you like to your bookstore.";
	public static string		quest1_objective1 = "Tap on a the \"Add Book\" icon to visit the library";
	/// <summary>
	/// Quest objective text names UI labels, such as "My All-Time Bests", which must match the
	/// labels actually shown.
	/// </summary>
	public static string		quest1_objective2 = "Search for a book and add it to \"My All-Time Bests\" selection";
	public static string		quest1_objective3 = "Back to store";

	public static string		quest2_title = "Decorate your Store";
	public static string		quest2_description = "Books are not the only things that can be used to express your personality. You can decorate your store with various bookshelves and furnitures. Buy a bookshelf, and place it in your store.";
	public static string		quest2_objective1 = "Press the edit button to enter store edit mode";
	public static string		quest2_objective2 = "Enter the itemshop and buy a new Bookshelf";
	public static string		quest2_objective3 = "Add a shelf to Store (Tap & Hold)";
	public static string		quest2_objective4 = "Change object Angle, Position";
	public static string		quest2_objective5 = "Press the edit button again to exit store edit mode";

	public static string		quest3_title = "Browse Bookstores";
	public static string		quest3_description = "Imagine you stepped into a bookstore in real life. What would you do first? You would skim through bookshelves, and then open a book that catches your eye. Same thing applies to BookAnd.";
	public static string		quest3_objective1 = "Tap on a bookshelf to switch to bookshelf view (zoom into a bookshelf)";
	/// <summary>
	/// The requirement of at least two shelves exists only in this text; it states a condition but
	/// does not enforce it.
	/// </summary>
	public static string		quest3_objective2 = "Flick left/right to move to the next bookshelf (you would need at least 2 shelves in your store)";
	public static string		quest3_objective3 = "Tap on a book to open detailed book info view";
	public static string		quest3_objective4 = "Close book info and press the switch view icon (blue icon on top right) to go back to store view";

	public static string		quest4_title = "Update your Store Profile";
	public static string		quest4_description = "Store Profile is where you can write about your store and yourself, so that visitors can understand the main concept of your store. You can also help other users find your store by setting appropriate tags. Let's update your store profile now.";
	public static string		quest4_objective1 = "In the store view mode, tap on your store title bar (on the top bar menu) to open your store profile";
	public static string		quest4_objective2 = "Add your information";
	public static string		quest4_objective3 = "Close profile screen";

	public static string		quest5_title = "Use the Store Hub";
	public static string		quest5_description = "It's time to visit other BookAnd stores. There are many other interesting bookstores out there in BookAnd and Store Hub is the place to find them!";
	public static string		quest5_objective1 = "Open Store Hub by pressing the Store Hub Icon";
	public static string		quest5_objective2 = "Tap on one of the stores listed in Store Hub";
	public static string		quest5_objective3 = "Tap on one of the reviews listed in Store Hub";
	public static string		quest5_objective4 = "Search a store with a keyword (\"Amazon\" in this case)";

	public static string		quest6_title = "Visit Other Stores";
	public static string		quest6_description = "Once you find a store to visit, let's move on. Visit the store, and browse books in the store. Like the store? Then add it to your favorites!";
	public static string		quest6_objective1 = "Go to Store Hub and tap on one of the stores listed in Store Hub";
	public static string		quest6_objective2 = "Press the \"Visit Store\" button";
	public static string		quest6_objective3 = "Open Store Profile";
	public static string		quest6_objective4 = "Browse the store and add as a \"Favorite\"";

	public static string		quest7_title = "Interact with other users";
	public static string		quest7_description = "There are a few actions you can do on other user's stores. The owner of the store will receive notifications for the actions you make. Let's start building a relationship by appreciating store owner's efforts to provide wonderful book selections and reviews.";
	public static string		quest7_objective1 = "Open your favorites list by pressing the button on the bottom left corner, and visit one of the stores";
	public static string		quest7_objective2 = "Write in their GuestBook";
	public static string		quest7_objective3 = "Like a Book Review";
	public static string		quest7_objective4 = "Pick a Book and add it to your bookstore";

	public static string		quest8_title = "Selection Management";
	public static string		quest8_description = "A Selection is the base unit with which you group your books. Each bookshelf physically represents one selection, but you can manage selections even without bookshelves. See how it works on our tutorial video, and then manage your own selections.";
	public static string		quest8_objective1 = "Create New Selection";
	public static string		quest8_objective2 = "Add Existing Book to a Selection";
	public static string		quest8_objective3 = "Delete a Book from a Selection";
	public static string		quest8_objective4 = "Attach a Selection to Bookshelf";

	public static string		quest9_title = "Write a Review";
	public static string		quest9_description = "Reviews are the best way to recommend a book to others. Long or short, you can express your opinion for the book through a review. Along with selections, reviews will be the DNA of your bookstore. Let's write your first review.";
	public static string		quest9_objective1 = "Open a book in your list, and write review";

	public static string		quest10_title = "Managing Bookshelf";
	public static string		quest10_description = "You can rearrange books in your bookshelves at any time. Deciding which book to display is very important in BookAnd, so you'd better get used to how to manage books in your bookshelf.";
	/// <summary>
	/// Same text as quest3_objective1 but a separate field, so rewording one leaves the other
	/// unchanged.
	/// </summary>
	public static string		quest10_objective1 = "Tap on a bookshelf to switch to bookshelf view (zoom into a bookshelf)";
	public static string		quest10_objective2 = "Open \"My Books\" tray by pressing button on bottom-right corner of screen";
	public static string		quest10_objective3 = "Tap & Hold on a book in My Books tray, and then drag it onto one of the slots in bookshelf";
	public static string		quest10_objective4 = "Tap & Hold on a book in Bookshelf, and then drag it back to the tray or to the trash can to remove from selection";
	public static string		quest10_objective5 = "Close \"My Books\" tray by pressing the close button on bottom-right corner of screen to finish editing";
	public static string		quest10_objective6 = "Tap on the title bar (on the top bar menu) to open the bookshelf selection info";
	public static string		quest10_objective7 = "Change Selection description (or title)";

	public static string		SalesReport_Title = "Sales Report";

	// AddBook Specific Messages
	public static string		AddBook_NoMoney = "Not enough money to add this book.";
	public static string		AddBook_Error = "Failed to add book. Please try again.";

	public static string		ReadingSession_LoadFail = "Failed to load the reading session. Please try again later.";
	public static string		ReadingSession_CommentFail = "Failed to post your comment. Please try again later.";

	/// <summary>
	/// Opens with a newline and states an 80-character limit; the limit is only wording here.
	/// </summary>
	public static string		BoastTitle = "\nBoast your bookshelf :\n(Max. 80 characters)";
}
