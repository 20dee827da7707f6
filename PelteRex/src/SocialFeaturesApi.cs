/*
 * Client for the conversation, message and member endpoints. The message calls and the member-list
 * call come in two forms: the ...Async methods return ApiResult with failure details, while the
 * others return only the value or a bool. Routes come from ApiRoutes, except the conversation
 * list, create and instant-conversation calls, which use literal paths. DeleteConversationResponse
 * is the body read back when a conversation is deleted.
 */
using System.Collections.Generic;
using Selvoro;
using Selvoro.Model.Social;
using System.Threading.Tasks;

public class SocialFeaturesApi : WebApiBase
{
    public SocialFeaturesApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {
    }

    public Task<List<ConversationDto>> GetConversations()
    {
        // Shares its path with CreateConversation and differs only in the HTTP method.
        return Get<List<ConversationDto>>("/api/v2/conversations");
    }

    public Task<ConversationDto> CreateConversation(CreateConversationRequest request)
    {
        return Post<ConversationDto>("/api/v2/conversations", request);
    }

    /// <summary>
    /// Deletes a conversation; the typed result surfaces `deletedForEveryone`.
    /// </summary>
    public Task<ApiResult<DeleteConversationResponse>> DeleteConversationAsync(long id)
    {
        // No plain-valued variant exists for deleting a conversation, so callers always get the
        // full ApiResult.
        return DeleteAsync<DeleteConversationResponse>(ApiRoutes.SocialDeleteConversation(id));
    }

    /// <summary>GET conversation members with typed failure diagnostics.</summary>
    public Task<ApiResult<List<ConversationMember>>> GetConversationMembersAsync(long id)
    {
        return GetAsync<List<ConversationMember>>(ApiRoutes.SocialMembers(id));
    }

    /// <summary>
    /// GET messages with typed failure diagnostics, paged by `beforeId` and `size`.
    /// </summary>
    public Task<ApiResult<MessageListResponse>> GetMessagesAsync(long id, long beforeId, int size)
    {
        // beforeId and size are built into the route by ApiRoutes, not sent as a body.
        return GetAsync<MessageListResponse>(ApiRoutes.SocialMessages(id, beforeId, size));
    }

    /// <summary>Send a message with typed failure diagnostics.</summary>
    public Task<ApiResult<MessageDto>> SendMessageAsync(long id, SendMessageRequest request)
    {
        return PostAsync<MessageDto>(ApiRoutes.SocialSendMessage(id), request);
    }

    /// <summary>Edit a message with typed failure diagnostics.</summary>
    public Task<ApiResult<MessageDto>> EditMessageAsync(long id, long messageId, EditMessageRequest request)
    {
        return PutAsync<MessageDto>(ApiRoutes.SocialEditMessage(id, messageId), request);
    }

    /// <summary>Delete a message with typed failure diagnostics.</summary>
    public Task<ApiResult<object>> DeleteMessageAsync(long id, long messageId)
    {
        return DeleteAsync<object>(ApiRoutes.SocialDeleteMessage(id, messageId));
    }

    public Task<ConversationDto> CreateInstantConversation(long? gameId, long? roomId, int userId)
    {
        // The anonymous object's property names become the body keys, and null gameId or roomId
        // values are passed through unchanged.
        return Post<ConversationDto>("/api/v2/conversations/instant", new
        {
            userId,
            gameId,
            roomId
        });
    }

    public Task<MessageListResponse> GetMessages(long conversationId, long beforeId, int size)
    {
        return Get<MessageListResponse>(ApiRoutes.SocialMessages(conversationId, beforeId, size));
    }

    public Task<MessageDto> SendMessage(long conversationId, SendMessageRequest request)
    {
        return Post<MessageDto>(ApiRoutes.SocialSendMessage(conversationId), request);
    }

    public Task<MessageDto> EditMessage(long conversationId, long messageId, EditMessageRequest request)
    {
        return Put<MessageDto>(ApiRoutes.SocialEditMessage(conversationId, messageId), request);
    }

    public Task<bool> DeleteMessage(long conversationId, long messageId)
    {
        // Returns only a bool from the base Delete; DeleteMessageAsync keeps the error details for
        // the same route.
        return Delete(ApiRoutes.SocialDeleteMessage(conversationId, messageId));
    }

    public async Task<bool> ReadConversation(long conversationId)
    {
        // Posts with a null body and keeps only the success flag.
        var response = await PostAsync<object>(ApiRoutes.SocialReadConversation(conversationId), null);
        return response.IsSuccess;
    }

    public async Task<bool> ReportMessage(long conversationId, long messageId)
    {
        // Posts with a null body and keeps only the success flag.
        var response = await PostAsync<object>(ApiRoutes.SocialReportMessage(conversationId, messageId), null);
        return response.IsSuccess;
    }

    public Task<List<ConversationMember>> GetConversationMembers(long conversationId)
    {
        return Get<List<ConversationMember>>(ApiRoutes.SocialMembers(conversationId));
    }

    public async Task<bool> AddMember(long conversationId, AddMemberRequest request)
    {
        // A null request returns false without a call.
        if (request == null)
        {
            return false;
        }

        // Only UserId and Role are copied into the body, so other fields of AddMemberRequest are
        // not sent.
        var response = await PostAsync<object>(ApiRoutes.SocialMembers(conversationId), new
        {
            userId = request.UserId,
            role = request.Role
        });

        return response.IsSuccess;
    }

    public Task<bool> RemoveMember(long conversationId, int targetUserId)
    {
        // Uses the same base Delete as DeleteMessage, reporting only success or failure.
        return Delete(ApiRoutes.SocialRemoveMember(conversationId, targetUserId));
    }
}

/// <summary>
/// Result of deleting a conversation. `deletedForEveryone` tells whether the
/// delete applies to all participants.
/// </summary>
[System.Serializable]
public class DeleteConversationResponse
{
    public bool deletedForEveryone;
}
