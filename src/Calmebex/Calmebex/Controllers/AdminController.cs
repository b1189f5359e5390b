/*
 * Admin pages for guest records in the users table, with each action opening its own
 * CalmebexDataContext. OnActionExecuting runs before every action here and redirects to Home/login
 * unless Session["check"] holds 2. AddGuest stores uploaded images under ~/Content and inserts the
 * bound user, and update_Guest copies edited fields onto the row with the same Id. Search, delete
 * and the update form find a guest by first name by loading the whole table and comparing in
 * memory. They pass status messages to the next request through TempData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Calmebex.Models;
using System.IO;

namespace Calmebex.Controllers
{
    public class AdminController : Controller
    {
        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Equals compares boxed values, so only an int 2 passes; a missing key or a 2 stored
            // as another type fails, and setting Result stops the action from running.
            if (!Equals(Session["check"], 2)) filterContext.Result = RedirectToAction("login", "Home");
        }
        public ActionResult Index()
        {
            return View();
        }
        public ActionResult Add()
        {
            return View();
        }
        public ActionResult AddGuest(user us)
        {
            CalmebexDataContext bdc=new CalmebexDataContext();
            
                // Each allowed image (png, jpg, jpeg or gif, in any case) is saved as img_ plus a
                // 32-digit hex GUID plus its own extension, e.g. img_<guid>.JPG; if several files
                // pass, us.path keeps the last one.
                for (int i = 0; i < Request.Files.Count; i++)
                {
                    var file = Request.Files[i];
                    var fileName = "~/Content/";
                    string newFileName = "img_" + Guid.NewGuid().ToString("N");
                    var originalfile = Path.GetFileName(file.FileName);

                    var type = Path.GetExtension(originalfile);
                    if (!new[] { ".png", ".jpg", ".jpeg", ".gif" }.Contains(type.ToLower())) continue;
                    newFileName = newFileName + type;
                    file.SaveAs(Server.MapPath(fileName + newFileName));
                    us.path = (fileName + newFileName);
                }
            
            
            
            // If any of these fields is unbound, nothing is inserted and the user returns to the
            // Add form.
            if (us.firstname != null && us.lastname != null && us.email != null && us.address != null && us.cnic != null && us.sex != null && us.password != null)
            {
                if (us.mobile.ToString() != null)
                {
                    bdc.users.InsertOnSubmit(us);
                    bdc.SubmitChanges();


                    Session["Id"] = us.Id;

                    return RedirectToAction("Index");
                }
            }
            return RedirectToAction("Add");
        }
        public ActionResult update_Guest(user us)
        {
            CalmebexDataContext bdc = new CalmebexDataContext();
            if (us.firstname != null && us.lastname != null && us.email != null && us.address != null && us.cnic != null )
            {
                if (us.mobile.ToString() != null && bdc.users.Any(x => x.Id == us.Id))
                {
                    // The loaded row is tracked by bdc, so SubmitChanges writes the changes to
                    // these six fields; password, sex and path stay unchanged.
                    var result_User = bdc.users.First(x => x.Id == us.Id);
                    result_User.firstname = us.firstname;
                    result_User.lastname = us.lastname;
                    result_User.email = us.email;
                    result_User.address = us.address;
                    result_User.mobile = us.mobile;
                    result_User.cnic = us.cnic;

                    bdc.SubmitChanges();
                    TempData["notice"] = "Guest is  successfully Updated.";
                    return RedirectToAction("Index");
                }
            }


            TempData["notice"] = "Guest is not successfully Updated.";

            return RedirectToAction("Update");
        }
        public ActionResult Delete()
        {
            return View();
        }
        public ActionResult Update()
        {
            return View();
        }
        /// <summary>
        /// Matching is exact and case-sensitive against the query as sent or trimmed: " Ann " finds
        /// Ann, but "ann" does not. firstname must not be null, since Trim is called on it.
        /// </summary>
        public JsonResult SearchResult(string firstname)
        {
            CalmebexDataContext bdc = new CalmebexDataContext();
            
            List<user> list = bdc.users.ToList();
            string trimmedName = firstname.Trim();
            user guest = new user();
            foreach (var t in list)
            {
                if (t.firstname == firstname || t.firstname==trimmedName)
                {
                    guest = t;
                    return Json(guest,JsonRequestBehavior.AllowGet);
                }

                // Reached only for users before a match; with no match the method returns null,
                // which MVC runs as an empty result.
                TempData["notice"] = "Guest doesnt exists or deleted";
            }
            return null;
        }
        public ActionResult Search()
        {

            return View();
        }
        public ActionResult View_Guest()
        {
            
            CalmebexDataContext bdc = new CalmebexDataContext();
            
            List<user> list = bdc.users.ToList();

            return View(list);
            
        }
        public ActionResult DeleteGuest(string firstname)
        {
            CalmebexDataContext bdc = new CalmebexDataContext();
            List<user> list = bdc.users.ToList();
            string trimmedName = firstname.Trim();
            user guest = new user();
            foreach (var t in list)
            {
                if (t.firstname == firstname || t.firstname == trimmedName)
                {
                    guest = t;
                    ViewBag.firstname = t.firstname;
                    ViewBag.lastname = t.lastname;
                    
                    TempData["notice"] = "Guest is successfully deleted";
                    break;
                }

                TempData["notice"] = "Guest is not successfully deleted.";
           

            }
           
            // guest starts as a new user whose Id is 0, so 0 means no match and nothing is
            // deleted.
            if (guest.Id != 0)
            {
                bdc.users.DeleteOnSubmit(guest);
            }
            bdc.SubmitChanges();
            return RedirectToAction("View_Guest");
        }
        /// <summary>
        /// firstname holds a '|'-separated record: index 0 is the first name, 1 the last name, 3
        /// email, 4 address, 5 mobile and 6 cnic, and index 2 is not read. Fewer than seven parts
        /// throws IndexOutOfRangeException, and a non-numeric mobile makes int.Parse throw
        /// FormatException.
        /// </summary>
        public ActionResult UpdateGuest(string firstname)
        {
            CalmebexDataContext bdc = new CalmebexDataContext();
            user guest = new user();
            List<user> list = bdc.users.ToList();
            var result = firstname.Split('|');
            guest.firstname = result[0];
            guest.lastname = result[1];
            guest.email = result[3];
            guest.address = result[4];
            guest.mobile = int.Parse(result[5]);
            guest.cnic = result[6];
            if (guest.firstname != null && guest.lastname != null && guest.email != null && guest.address != null && guest.cnic != null)
            {
                if (guest.mobile.ToString() != null)
                {
                    // With several matches, ViewBag.Id keeps the last one's Id in list order; with
                    // none, it stays unset.
                    foreach (var t in list)
                    {
                        if (t.firstname == guest.firstname)
                        {


                            ViewBag.Id = t.Id;

                            
                        }

                    }
                    ViewBag.firstname = result[0];
                    ViewBag.lastname = result[1];
                   
                    ViewBag.address = result[4];
                    ViewBag.email = result[3];
                    ViewBag.mobile = result[5];
                    ViewBag.cnic = result[6];
                    
                    

                    // The Update view renders directly from these ViewBag entries, with ViewBag
                    // also passed as the model.
                    return View("Update",ViewBag);
                }
            }
          
           return RedirectToAction("View_Guest");
        }
    }
}
