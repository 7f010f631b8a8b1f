using System;
using GalroRo.Interior.Product;
using GalroRo.Interior.Settings;
using Xunit;

namespace GalroRo.Interior.Tests
{
	public class ProductTests
	{
		[Fact]
		public void OnlineLocationRoundTripsThroughSettingStore()
		{
			using( TempDir tdDir = new TempDir() )
			{
				SettingStore ssWrite = new SettingStore( tdDir.File( "app.settings" ) );
				OnlineLocation olEmpty = new OnlineLocation( "key-1", ssWrite );
				ssWrite["Application\\OnlineLocation"] = olEmpty.EncodeProductLocation( "key-1", "http://127.0.0.1:8080/", "products/tool", "feedback/post" );
				ssWrite.Save();

				OnlineLocation olRead = new OnlineLocation( "key-1", new SettingStore( tdDir.File( "app.settings" ) ) );
				Assert.Equal( new Uri( "http://127.0.0.1:8080/" ), olRead.Domain );
				Assert.Equal( "http://127.0.0.1:8080/products/tool", olRead.ProductURL );
				Assert.Equal( "http://127.0.0.1:8080/feedback/post", olRead.FeedbackURL );
			}
		}
	}
}
