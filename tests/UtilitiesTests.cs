/*
 * The tests check how AuthTokens parses a token response and the two forms of upload-session
 * address that Endpoints builds.
 */
using System;
using SharePoint.Utilities;
using Xunit;

namespace SharePoint.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void AuthTokensReadTheResponseAndExpireFiveMinutesEarly()
        {
            var before = DateTime.Now;
            var tokens = new AuthTokens("{\"access_token\":\"at\",\"refresh_token\":\"rt\",\"expires_in\":\"3600\"}");

            Assert.Equal("at", tokens.AccessToken);
            Assert.Equal("rt", tokens.RefreshToken);
            // An expires_in of "3600" is expected to give an expiry 3300 seconds ahead, which is
            // five minutes early. Bounding it by the clock before and after construction keeps the
            // check stable.
            Assert.InRange(tokens.Expiration, before.AddSeconds(3300), DateTime.Now.AddSeconds(3300));
            Assert.False(tokens.IsExpired());
        }

        [Fact]
        public void AuthTokensWithoutARefreshTokenThrow()
        {
            // A response without refresh_token is expected to throw NullReferenceException from
            // the constructor rather than leave RefreshToken null.
            Assert.Throws<NullReferenceException>(() => new AuthTokens("{\"access_token\":\"at\",\"expires_in\":\"3600\"}"));
        }

        [Fact]
        public void UploadSessionAddressesForADriveRootAndAFolder()
        {
            // With an empty drive id the first argument becomes drives/{id}/root. Otherwise the
            // first argument is the folder under items/ in the given drive.
            Assert.Equal("https://graph.microsoft.com/v1.0/drives/d1/root:/clip.mp4:/createUploadSession",
                Endpoints.GetCreateUploadSessionEndpoint("d1", "", "clip.mp4"));
            Assert.Equal("https://graph.microsoft.com/v1.0/drives/d1/items/f1:/clip.mp4:/createUploadSession",
                Endpoints.GetCreateUploadSessionEndpoint("f1", "d1", "clip.mp4"));
        }
    }
}
