/*
 * Lets the user attach files or camera photos to a new task, adding each one to the static
 * NewTaskViewModel.TaskAttachment collection that the page's list displays. The constructor fills
 * the picker from AttachList, adds a toolbar item that opens the picker, and binds the list.
 * Choosing an entry maps its label to a key, checks storage permission, then either picks a file
 * (decoding base64 on iOS, using raw bytes elsewhere) or takes a photo. The picker is then reset
 * to no selection so the same option can be chosen again.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Plugin.FilePicker;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Multilingual;
using Plugin.Permissions.Abstractions;
using ObreRel.Helper;
using ObreRel.Model;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View.NewTask
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class AtachmentsPage : ContentPage
	{
		private ToolbarItem Net;
		MediaFile _mediaFile;
		public static MRestService WScaller = new MRestService();
		/// <summary>
		/// Lookup is by the picker's item text, so these labels must match the items added in the
		/// constructor; 0 selects the file branch and 1 selects the camera branch.
		/// </summary>
		Dictionary<string, int> AttachList = new Dictionary<string, int>()
		{
			{"Attach File",0 },
			{"Capture Image",1 }
		};
		string selectedAttach;
		int key, GroupID;

		public AtachmentsPage()
		{
			InitializeComponent();

			foreach (string  item in AttachList.Keys)
			{
				attachPicker.Items.Add(item);
			}
			 
			Net = new ToolbarItem
			{
				Text = "Add attatch",
				Icon = "attatch.png"
			};
			// Focusing the picker opens its list; the choice itself is handled in
			// AttachPicker_SelectedIndexChanged.
			Net.Clicked += async(sender, e) =>
			{
				attachPicker.Focus ( );
			};

			 this.ToolbarItems.Add(Net);

			// Binding only happens if BindingContext is already a NewTaskViewModel at this point;
			// otherwise the list stays unbound.
			ViewAtachments();
		}

		private async void AttachPicker_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Setting SelectedIndex back to -1 fires this handler again, and this check makes that
			// second call do nothing.
			if (attachPicker.SelectedIndex > -1)
			{
				selectedAttach = attachPicker.Items[attachPicker.SelectedIndex];

				var selectedIndex = attachPicker.SelectedIndex;

				key = AttachList[selectedAttach];

				var ps = await Utilities.PermissionsCheck(Permission.Storage, "you will need that Storage");
				// When permission is refused, nothing is added, but the picker is still reset at
				// the end.
				if (ps == PermissionStatus.Granted)
				{
					if (key == 0)
					{
						try
						{
							if (Device.OS == TargetPlatform.iOS)
							{

								var base64 = await Utilities.SelectImage();

								if (base64 != null)
								{
									var imageBytes = Convert.FromBase64String(base64);

									var _imageStream = Utilities.ConvertByteToStream(imageBytes);

									var content = new MultipartFormDataContent();
									HttpContent attach = new StreamContent(_imageStream);
									var fileName = "file ios";
									content.Add(attach, "\"file\"", fileName);

									// The id is the count before adding plus one, so with two
									// attachments already present the new one gets 3.
									NewTaskViewModel.TaskAttachment.Add(new Attatchments
									{
										filePath = fileName,
										Filetype = "file",
										TaskAttchmentId = NewTaskViewModel.TaskAttachment.Count + 1,
										Id = 0,
										stream = imageBytes
									});

								}
							}
							else
							{
								var file = await CrossFilePicker.Current.PickFile();
								// A cancelled pick resets the picker before returning early.
								if (file == null)
								{
									attachPicker.SelectedIndex = -1;
									return;
								}

								var _stream = new System.IO.MemoryStream(file.DataArray);
								var content = new MultipartFormDataContent();
								HttpContent attach = new StreamContent(_stream);
								content.Add(attach, "\"file\"", file.FileName);

								NewTaskViewModel.TaskAttachment.Add(new Attatchments
								{
									filePath = file.FileName,
									Filetype = "file",
									TaskAttchmentId = NewTaskViewModel.TaskAttachment.Count + 1,
									Id = 0,
									stream = file.DataArray
								});
							}


						}
						catch (Exception ex)
						{
							// Errors are shown on the detail page of the current root, which is
							// cast to RootPage.
							await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
						}


					}
					else if (key == 1)
					{
						try
						{
							var base64 = await Utilities.TakeImage();
							// A null result means no photo was taken, so the picker is reset and
							// nothing is added.
							if (base64 == null)
							{
								attachPicker.SelectedIndex = -1;
								return;
							}
							var imageBytes = Convert.FromBase64String(base64);

							var _imageStream = Utilities.ConvertByteToStream(imageBytes);

							var content = new MultipartFormDataContent();
							HttpContent attach = new StreamContent(_imageStream);

							var fileName = "Cam";
							content.Add(attach, "\"file\"", fileName);

							NewTaskViewModel.TaskAttachment.Add(new Attatchments
							{
								filePath = fileName,
								Filetype = "file",
								TaskAttchmentId = NewTaskViewModel.TaskAttachment.Count + 1,
								Id = 0,
								stream = imageBytes
							});

						}
						catch (Exception ex)
						{
							await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
						}
					}

				}
			}
			// Runs after success, failure or refused permission, leaving the picker with no
			// selection.
			attachPicker.SelectedIndex = -1;
		}


		async void ViewAtachments()
		{
			try
			{
				base.OnAppearing();
				var viewmodel = this.BindingContext as NewTaskViewModel;
				if (viewmodel != null)
				{
					// The collection is static, so clearing it here drops attachments left over
					// from an earlier page.
					NewTaskViewModel.TaskAttachment.Clear();
					viewmodel.IsLoading = true;
					SessionsList.ItemsSource = NewTaskViewModel.TaskAttachment;
					viewmodel.IsLoading = false;
				}
			}
			catch (Exception ex)
			{
				await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
			}
		}



	}
}
