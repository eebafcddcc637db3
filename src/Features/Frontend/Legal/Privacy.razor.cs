/*
 * Renders a fixed privacy policy page by writing its render tree by hand instead of from markup.
 * BuildRenderTree first passes a title and a description to the PageMetaData component. It then
 * appends the policy as a run of raw HTML strings, one heading, paragraph or whole list per call.
 * No field, parameter or input is read, so every render produces the same tree, and a re-render
 * leaves the diff with nothing to change.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PinguApps.BlazorComponents.Controls;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Legal;

/// <summary>
/// The Route attribute makes the component routable at /privacy. Without it the page could only be
/// shown by placing it inside another component.
/// </summary>
[Route("/privacy")]
public class Privacy : ComponentBase
{
	/// <summary>
	/// Each builder call carries a literal sequence number, here 0 through 65 in source order.
	/// Blazor uses these numbers to match frames between renders, so each call must keep one fixed
	/// number that is unique in this method. A new block can take any unused number, and shifting
	/// the later ones is harmless because the tree never varies at runtime.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Attributes 1 and 2 belong to this component only because they sit between OpenComponent
		// and CloseComponent. If they were added after CloseComponent, the builder would throw,
		// since attributes may only follow an element or component frame.
		builder.OpenComponent<PageMetaData>(0);
		// The attribute names must match parameters declared on PageMetaData. Blazor throws when
		// it sets a parameter the component does not declare, unless that component captures
		// unmatched values. The title text is passed exactly as written, pipe separator included.
		builder.AddAttribute(1, "Title", "Privacy Policy | ZenmeLin");
		// The description is a plain string handed to PageMetaData as it is. Unlike the markup
		// blocks below, it is not parsed as HTML at this point.
		builder.AddAttribute(2, "Description", "This is the privacy policy for ZenmeLin. It applies to all of our products and services, including those that are available on third-party websites or platforms.");
		builder.CloseComponent();
		// The newline fragments only add whitespace between blocks.
		builder.AddMarkupContent(3, "\n\n");

		// Every AddMarkupContent string is inserted as raw HTML with no encoding. Tags must be
		// balanced within each single string. That is why each list is opened and closed inside
		// one call. Literal quotes are written as &quot; and apostrophes are left bare, which is
		// valid inside element text.
		builder.AddMarkupContent(4, "<h1>Privacy Policy</h1>\n");
		// The update date is plain text. The Changes section near the end tells readers this date
		// is revised with each change, so an edit to the policy text goes together with a new date
		// here.
		builder.AddMarkupContent(5, "<p>Last updated: June 18, 2022</p>\n");
		// The opening paragraphs sit directly under the h1, before any h2. This starts the heading
		// order h1, h2, h3, h4 that the rest of the page follows.
		builder.AddMarkupContent(6, "<p>This Privacy Policy describes Our policies and procedures on the collection, use and disclosure of Your information when You use the Service and tells You about Your privacy rights and how the law protects You.</p>\n");
		builder.AddMarkupContent(7, "<p>We use Your Personal data to provide and improve the Service. By using the Service, You agree to the collection and use of information in accordance with this Privacy Policy.</p>\n");

		// The sections below nest in a fixed way: h2 for top-level parts, h3 for sections within
		// them, and h4 for subsections. New headings should keep to this order so the page outline
		// stays consistent.
		builder.AddMarkupContent(8, "<h2>Interpretation and Definitions</h2>\n");
		builder.AddMarkupContent(9, "<h3>Interpretation</h3>\n");
		// Capitalized terms used through the page refer to the definition list written next.
		// Renaming a term there means checking each later paragraph that uses it.
		builder.AddMarkupContent(10, "<p>The words of which the initial letter is capitalized have meanings defined under the following conditions. The following definitions shall have the same meaning regardless of whether they appear in singular or in plural.</p>\n");
		builder.AddMarkupContent(11, "<h3>Definitions</h3>\n");
		builder.AddMarkupContent(12, "<p>For the purposes of this Privacy Policy:</p>\n");
		// All eleven definitions sit in one string, and each li wraps its text in a p. Attribute
		// quotes are C# escapes, while quotes in the text use &quot;. The link opens in a new tab,
		// and noopener stops the opened page from reaching this window through window.opener.
		builder.AddMarkupContent(13, "<ul><li><p><strong>Account</strong> means a unique account created for You to access our Service or parts of our Service.</p></li>\n    <li><p><strong>Company</strong> (referred to as either &quot;the Company&quot;, &quot;We&quot;, &quot;Us&quot; or &quot;Our&quot; in this Agreement) refers to ZenmeLin.</p></li>\n    <li><p><strong>Cookies</strong> are small files that are placed on Your computer, mobile device or any other device by a website, containing the details of Your browsing history on that website among its many uses.</p></li>\n    <li><p><strong>Country</strong> refers to:  United Kingdom</p></li>\n    <li><p><strong>Device</strong> means any device that can access the Service such as a computer, a cellphone or a digital tablet.</p></li>\n    <li><p><strong>Personal Data</strong> is any information that relates to an identified or identifiable individual.</p></li>\n    <li><p><strong>Service</strong> refers to the Website.</p></li>\n    <li><p><strong>Service Provider</strong> means any natural or legal person who processes the data on behalf of the Company. It refers to third-party companies or individuals employed by the Company to facilitate the Service, to provide the Service on behalf of the Company, to perform services related to the Service or to assist the Company in analyzing how the Service is used.</p></li>\n    <li><p><strong>Usage Data</strong> refers to data collected automatically, either generated by the use of the Service or from the Service infrastructure itself (for example, the duration of a page visit).</p></li>\n    <li><p><strong>Website</strong> refers to ZenmeLin, accessible from <a href=\"https://tools-site.example\" rel=\"external nofollow noopener\" target=\"_blank\">https://tools-site.example</a></p></li>\n    <li><p><strong>You</strong> means the individual accessing or using the Service, or the company, or other legal entity on behalf of which such individual is accessing or using the Service, as applicable.</p></li></ul>\n");

		// This is the second top-level part. Its h3 and h4 sections run through Security, up to
		// the next h2.
		builder.AddMarkupContent(14, "<h2>Collecting and Using Your Personal Data</h2>\n");
		builder.AddMarkupContent(15, "<h3>Types of Data Collected</h3>\n");
		builder.AddMarkupContent(16, "<h4>Personal Data</h4>\n");
		builder.AddMarkupContent(17, "<p>While using Our Service, We may ask You to provide Us with certain personally identifiable information that can be used to contact or identify You. Personally identifiable information may include, but is not limited to:</p>\n");
		// A list with only one item is still written as a full ul and li, both inside one string.
		builder.AddMarkupContent(18, "<ul><li>Usage Data</li></ul>\n");
		builder.AddMarkupContent(19, "<h4>Usage Data</h4>\n");
		builder.AddMarkupContent(20, "<p>Usage Data is collected automatically when using the Service.</p>\n");
		builder.AddMarkupContent(21, "<p>Usage Data may include information such as Your Device's Internet Protocol address (e.g. IP address), browser type, browser version, the pages of our Service that You visit, the time and date of Your visit, the time spent on those pages, unique device identifiers and other diagnostic data.</p>\n");
		builder.AddMarkupContent(22, "<p>When You access the Service by or through a mobile device, We may collect certain information automatically, including, but not limited to, the type of mobile device You use, Your mobile device unique ID, the IP address of Your mobile device, Your mobile operating system, the type of mobile Internet browser You use, unique device identifiers and other diagnostic data.</p>\n");
		builder.AddMarkupContent(23, "<p>We may also collect information that Your browser sends whenever You visit our Service or when You access the Service by or through a mobile device.</p>\n");

		// This h4 sits under the Types of Data Collected h3, alongside Personal Data and Usage
		// Data.
		builder.AddMarkupContent(24, "<h4>Tracking Technologies and Cookies</h4>\n");
		builder.AddMarkupContent(25, "<p>We use Cookies and similar tracking technologies to track the activity on Our Service and store certain information. Tracking technologies used are beacons, tags, and scripts to collect and track information and to improve and analyze Our Service. The technologies We use may include:</p>\n");
		// The three items put a bold label straight inside each li, with no p wrapper, unlike the
		// definition list. The middle item has an external link with the same rel and target as
		// the Website definition. Its URL appears twice, as the href and as the visible text, so
		// any change must be made in both places.
		builder.AddMarkupContent(26, "<ul><li><strong>Cookies or Browser Cookies.</strong> A cookie is a small file placed on Your Device. You can instruct Your browser to refuse all Cookies or to indicate when a Cookie is being sent. However, if You do not accept Cookies, You may not be able to use some parts of our Service. Unless you have adjusted Your browser setting so that it will refuse Cookies, our Service may use Cookies.</li>\n    <li><strong>Flash Cookies.</strong> Certain features of our Service may use local stored objects (or Flash Cookies) to collect and store information about Your preferences or Your activity on our Service. Flash Cookies are not managed by the same browser settings as those used for Browser Cookies. For more information on how You can delete Flash Cookies, please read &quot;Where can I change the settings for disabling, or deleting local shared objects?&quot; available at <a href=\"https://helpx.adobe.com/flash-player/kb/disable-local-shared-objects-flash.html#main_Where_can_I_change_the_settings_for_disabling__or_deleting_local_shared_objects_\" rel=\"external nofollow noopener\" target=\"_blank\">https://helpx.adobe.com/flash-player/kb/disable-local-shared-objects-flash.html#main_Where_can_I_change_the_settings_for_disabling__or_deleting_local_shared_objects_</a></li>\n    <li><strong>Web Beacons.</strong> Certain sections of our Service and our emails may contain small electronic files known as web beacons (also referred to as clear gifs, pixel tags, and single-pixel gifs) that permit the Company, for example, to count users who have visited those pages or opened an email and for other related website statistics (for example, recording the popularity of a certain section and verifying system and server integrity).</li></ul>\n");
		builder.AddMarkupContent(27, "<p>Cookies can be &quot;Persistent&quot; or &quot;Session&quot; Cookies. Persistent Cookies remain on Your personal computer or mobile device when You go offline, while Session Cookies are deleted as soon as You close Your web browser.</p>\n");
		builder.AddMarkupContent(28, "<p>We use both Session and Persistent Cookies for the purposes set out below:</p>\n");
		// Each li holds four p elements: the name, the cookie type, who administers it, and its
		// purpose. The spaces after each \n only indent the source text and do not change how the
		// page renders.
		builder.AddMarkupContent(29, "<ul><li><p><strong>Necessary / Essential Cookies</strong></p>\n        <p>Type: Session Cookies</p>\n        <p>Administered by: Us</p>\n        <p>Purpose: These Cookies are essential to provide You with services available through the Website and to enable You to use some of its features. They help to authenticate users and prevent fraudulent use of user accounts. Without these Cookies, the services that You have asked for cannot be provided, and We only use these Cookies to provide You with those services.</p></li>\n    <li><p><strong>Cookies Policy / Notice Acceptance Cookies</strong></p>\n        <p>Type: Persistent Cookies</p>\n        <p>Administered by: Us</p>\n        <p>Purpose: These Cookies identify if users have accepted the use of cookies on the Website.</p></li>\n    <li><p><strong>Functionality Cookies</strong></p>\n        <p>Type: Persistent Cookies</p>\n        <p>Administered by: Us</p>\n        <p>Purpose: These Cookies allow us to remember choices You make when You use the Website, such as remembering your login details or language preference. The purpose of these Cookies is to provide You with a more personal experience and to avoid You having to re-enter your preferences every time You use the Website.</p></li></ul>\n");
		builder.AddMarkupContent(30, "<p>For more information about the cookies we use and your choices regarding cookies, please visit our Cookies Policy or the Cookies section of our Privacy Policy.</p>\n");

		builder.AddMarkupContent(31, "<h3>Use of Your Personal Data</h3>\n");
		builder.AddMarkupContent(32, "<p>The Company may use Personal Data for the following purposes:</p>\n");
		// Seven purposes are listed, each an li around a p that starts with a bold label.
		builder.AddMarkupContent(33, "<ul><li><p><strong>To provide and maintain our Service</strong>, including to monitor the usage of our Service.</p></li>\n    <li><p><strong>To manage Your Account:</strong> to manage Your registration as a user of the Service. The Personal Data You provide can give You access to different functionalities of the Service that are available to You as a registered user.</p></li>\n    <li><p><strong>For the performance of a contract:</strong> the development, compliance and undertaking of the purchase contract for the products, items or services You have purchased or of any other contract with Us through the Service.</p></li>\n    <li><p><strong>To provide You</strong> with news, special offers and general information about other goods, services and events which we offer that are similar to those that you have already purchased or enquired about unless You have opted not to receive such information.</p></li>\n    <li><p><strong>To manage Your requests:</strong> To attend and manage Your requests to Us.</p></li>\n    <li><p><strong>For business transfers:</strong> We may use Your information to evaluate or conduct a merger, divestiture, restructuring, reorganization, dissolution, or other sale or transfer of some or all of Our assets, whether as a going concern or as part of bankruptcy, liquidation, or similar proceeding, in which Personal Data held by Us about our Service users is among the assets transferred.</p></li>\n    <li><p><strong>For other purposes</strong>: We may use Your information for other purposes, such as data analysis, identifying usage trends, determining the effectiveness of our promotional campaigns and to evaluate and improve our Service, products, services, marketing and your experience.</p></li></ul>\n");
		builder.AddMarkupContent(34, "<p>We may share Your personal information in the following situations:</p>\n");
		// The six sharing cases are bare li text with no p wrapper. The final item closes the ul
		// within the same string.
		builder.AddMarkupContent(35, "<ul><li><strong>With Service Providers:</strong> We may share Your personal information with Service Providers to monitor and analyze the use of our Service,  to contact You.</li>\n    <li><strong>For business transfers:</strong> We may share or transfer Your personal information in connection with, or during negotiations of, any merger, sale of Company assets, financing, or acquisition of all or a portion of Our business to another company.</li>\n    <li><strong>With Affiliates:</strong> We may share Your information with Our affiliates, in which case we will require those affiliates to honor this Privacy Policy. Affiliates include Our parent company and any other subsidiaries, joint venture partners or other companies that We control or that are under common control with Us.</li>\n    <li><strong>With business partners:</strong> We may share Your information with Our business partners to offer You certain products, services or promotions.</li>\n    <li><strong>With other users:</strong> when You share personal information or otherwise interact in the public areas with other users, such information may be viewed by all users and may be publicly distributed outside.</li>\n    <li><strong>With Your consent</strong>: We may disclose Your personal information for any other purpose with Your consent.</li></ul>\n");

		// Retention, Transfer, Disclosure and Security follow as further h3 sections under the
		// same h2.
		builder.AddMarkupContent(36, "<h3>Retention of Your Personal Data</h3>\n");
		builder.AddMarkupContent(37, "<p>The Company will retain Your Personal Data only for as long as is necessary for the purposes set out in this Privacy Policy. We will retain and use Your Personal Data to the extent necessary to comply with our legal obligations (for example, if we are required to retain your data to comply with applicable laws), resolve disputes, and enforce our legal agreements and policies.</p>\n");
		builder.AddMarkupContent(38, "<p>The Company will also retain Usage Data for internal analysis purposes. Usage Data is generally retained for a shorter period of time, except when this data is used to strengthen the security or to improve the functionality of Our Service, or We are legally obligated to retain this data for longer time periods.</p>\n");

		builder.AddMarkupContent(39, "<h3>Transfer of Your Personal Data</h3>\n");
		// The em dashes are literal characters in the string. They reach the page as written and
		// need no entity.
		builder.AddMarkupContent(40, "<p>Your information, including Personal Data, is processed at the Company's operating offices and in any other places where the parties involved in the processing are located. It means that this information may be transferred to — and maintained on — computers located outside of Your state, province, country or other governmental jurisdiction where the data protection laws may differ than those from Your jurisdiction.</p>\n");
		builder.AddMarkupContent(41, "<p>Your consent to this Privacy Policy followed by Your submission of such information represents Your agreement to that transfer.</p>\n");
		builder.AddMarkupContent(42, "<p>The Company will take all steps reasonably necessary to ensure that Your data is treated securely and in accordance with this Privacy Policy and no transfer of Your Personal Data will take place to an organization or a country unless there are adequate controls in place including the security of Your data and other personal information.</p>\n");

		// Disclosure splits into three h4 subsections. The first two have one paragraph each; the
		// last has a lead-in paragraph followed by a list.
		builder.AddMarkupContent(43, "<h3>Disclosure of Your Personal Data</h3>\n");
		builder.AddMarkupContent(44, "<h4>Business Transactions</h4>\n");
		builder.AddMarkupContent(45, "<p>If the Company is involved in a merger, acquisition or asset sale, Your Personal Data may be transferred. We will provide notice before Your Personal Data is transferred and becomes subject to a different Privacy Policy.</p>\n");
		builder.AddMarkupContent(46, "<h4>Law enforcement</h4>\n");
		builder.AddMarkupContent(47, "<p>Under certain circumstances, the Company may be required to disclose Your Personal Data if required to do so by law or in response to valid requests by public authorities (e.g. a court or a government agency).</p>\n");
		builder.AddMarkupContent(48, "<h4>Other legal requirements</h4>\n");
		builder.AddMarkupContent(49, "<p>The Company may disclose Your Personal Data in the good faith belief that such action is necessary to:</p>\n");
		// The five items are plain text with no inline markup.
		builder.AddMarkupContent(50, "<ul><li>Comply with a legal obligation</li>\n    <li>Protect and defend the rights or property of the Company</li>\n    <li>Prevent or investigate possible wrongdoing in connection with the Service</li>\n    <li>Protect the personal safety of Users of the Service or the public</li>\n    <li>Protect against legal liability</li></ul>\n");

		builder.AddMarkupContent(51, "<h3>Security of Your Personal Data</h3>\n");
		// The percent sign needs no escaping in a C# string or in HTML text.
		builder.AddMarkupContent(52, "<p>The security of Your Personal Data is important to Us, but remember that no method of transmission over the Internet, or method of electronic storage is 100% secure. While We strive to use commercially acceptable means to protect Your Personal Data, We cannot guarantee its absolute security.</p>\n");

		// From here to Contact Us, each part is an h2 followed by paragraphs or a list, with no h3
		// level.
		builder.AddMarkupContent(53, "<h2>Children's Privacy</h2>\n");
		// The age limit of 13 appears three times in this one string, so changing it means editing
		// each occurrence.
		builder.AddMarkupContent(54, "<p>Our Service does not address anyone under the age of 13. We do not knowingly collect personally identifiable information from anyone under the age of 13. If You are a parent or guardian and You are aware that Your child has provided Us with Personal Data, please contact Us. If We become aware that We have collected Personal Data from anyone under the age of 13 without verification of parental consent, We take steps to remove that information from Our servers.</p>\n");
		builder.AddMarkupContent(55, "<p>If We need to rely on consent as a legal basis for processing Your information and Your country requires consent from a parent, We may require Your parent's consent before We collect and use that information.</p>\n");

		builder.AddMarkupContent(56, "<h2>Links to Other Websites</h2>\n");
		builder.AddMarkupContent(57, "<p>Our Service may contain links to other websites that are not operated by Us. If You click on a third party link, You will be directed to that third party's site. We strongly advise You to review the Privacy Policy of every site You visit.</p>\n");
		builder.AddMarkupContent(58, "<p>We have no control over and assume no responsibility for the content, privacy policies or practices of any third party sites or services.</p>\n");

		builder.AddMarkupContent(59, "<h2>Changes to this Privacy Policy</h2>\n");
		builder.AddMarkupContent(60, "<p>We may update Our Privacy Policy from time to time. We will notify You of any changes by posting the new Privacy Policy on this page.</p>\n");
		// This paragraph points readers to the update line near the top of the page, the only
		// dated text in the policy. The two are kept in step by hand.
		builder.AddMarkupContent(61, "<p>We will let You know via email and/or a prominent notice on Our Service, prior to the change becoming effective and update the &quot;Last updated&quot; date at the top of this Privacy Policy.</p>\n");
		builder.AddMarkupContent(62, "<p>You are advised to review this Privacy Policy periodically for any changes. Changes to this Privacy Policy are effective when they are posted on this page.</p>\n");

		// Contact Us is the last section, and these are the final calls in the method.
		builder.AddMarkupContent(63, "<h2>Contact Us</h2>\n");
		builder.AddMarkupContent(64, "<p>If you have any questions about this Privacy Policy, You can contact us:</p>\n");
		// This is the only string with no trailing newline, since no block follows it. The contact
		// address is plain text rather than a mailto link, so it cannot be clicked.
		builder.AddMarkupContent(65, "<ul><li>By email: contact@tools-site.example</li></ul>");
	}
}
