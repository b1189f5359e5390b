/*
 * Handles the guest-facing pages of a room-booking site: static pages, the room list grouped by
 * category, reservations, sign-up and login, all reading and writing through CalmebexDataContext.
 * Login sets Session["email"] and Session["check"] (1 for a stored user, 2 for the admin account
 * from AppSettings), and Index clears the check flag again. bookroom relies on Session["email"]
 * set by a prior login, refuses bookings that overlap an existing reservation for the same room,
 * and reports the result and bill through TempData before redirecting to book.
 */
using System;
using System.Linq;

using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Web;
using System.Web.Mvc;
using Calmebex.Models;
using System.Data.Linq;

namespace Calmebex.Controllers
{
    public class HomeController : Controller
    {
        //
        // GET: /Home/

        public ActionResult Index()
        {
            // Landing on the home page drops the login-type flag, while Session["email"] is kept.
            Session["check"] = null;
            return View();
        }
        public ActionResult profile()
        {
            return View();
        }
        public ActionResult contact()
        {
            return View();
        }
        public ActionResult signup()
        {
            return View();
        }
        public ActionResult login()
        {
            return View();
        }
        public ActionResult view()
        {
            return View();
        }

        /// <summary>
        /// Loads every room and sorts its Id into one of five lists by trimmed category, so a
        /// stored value with trailing spaces still matches; rooms with any other category appear in
        /// no list.
        /// </summary>
        public ActionResult book()
        {
            List<int> singleBeds = new List<int>();
            List<int> doubleBeds = new List<int>();
            List<int> familyBeds = new List<int>();
            List<int> type1Rooms = new List<int>();
            List<int> type2Rooms = new List<int>();
            CalmebexDataContext Db = new CalmebexDataContext();
            var r = Db.Rooms.ToList();
            int i;
            for (i = 0; i < r.Count; i++)
            {
                if (r[i].category.Trim() == "single_bed")
                {
                    singleBeds.Add(r[i].Id);
                }
                else if (r[i].category.Trim() == "double_bed")
                {
                    doubleBeds.Add(r[i].Id);
                }
                else if (r[i].category.Trim() == "family_bed")
                {
                    familyBeds.Add(r[i].Id);
                }
                else if (r[i].category.Trim() == "type_1")
                {
                    type1Rooms.Add(r[i].Id);
                }
                else if (r[i].category.Trim() == "type_2")
                {
                    type2Rooms.Add(r[i].Id);
                }

            }
            // These display labels are separate from the lists below, and the view must pair them
            // by position.
            ViewBag.category = new string[5];
            ViewBag.category[0] = "Single Bed";
            ViewBag.category[1] = "Double_Bed";
            ViewBag.category[2] = "Family_Bed";
            ViewBag.category[3] = "Type_1";
            ViewBag.category[4] = "Type_2";
            ViewBag.single_bed = singleBeds;
            ViewBag.double_bed = doubleBeds;
            ViewBag.family_bed = familyBeds;
            ViewBag.type_1 = type1Rooms;
            ViewBag.type_2 = type2Rooms;
            return View(ViewBag);
        }
        
        public ActionResult bookroom(FormCollection fr,reservation re)
        {
            int bookedRoom = 0;
            string price = "";
            string s = fr["room_id"];
            // The posted room value is split on single spaces and its third token is taken as the
            // Id, so "Room No 7" yields 7.
            string[] sa= s.Trim().Split(' ');
            re.room_id = int.Parse(sa[2]);
            string sb = fr["date_f"];
            string sc = fr["date_t"];
            string[] sparts = sb.Split('/');
            string[] sparts1 = sc.Split('/');
           // Day and month are swapped, so an input of the form d/m/y becomes m/d/y before
           // DateTime.Parse, which uses the current culture.
           string sd = sparts[1] + "/" + sparts[0] + "/" + sparts[2];
            string se = sparts1[1] + "/" + sparts1[0] + "/" + sparts1[2];
            re.date_f = DateTime.Parse( sd.Trim()+" 12:00:00 AM");
            re.date_t = DateTime.Parse(se.Trim() + " 12:00:00 AM");
            CalmebexDataContext Db = new CalmebexDataContext();
            var u = Db.users.ToList();
            var r = Db.Rooms.ToList();
            var re1 = Db.reservations.ToList();
            // Runs the login check once per user row: with no email in the session, the first
            // iteration returns the login view. The matching user's Id becomes the reservation
            // owner.
            foreach(user us in u)
            {
                if (Session["email"] == null)
                {
                    TempData["notice"] = "You should login First to book room";
                    return View ("login");
                }
                if(us.email.Trim()== Session["email"].ToString().Trim())
                {
                    re.user_id = us.Id;
                }
            }
            foreach (reservation res in re1)
            {
                if(res.room_id==re.room_id)
                {
                    // The three tests catch a new start inside an existing stay, a new end inside
                    // it, or a new stay covering it entirely; any hit marks the room as taken.
                    if((re.date_f>=res.date_f && re.date_f <= res.date_t)|| (re.date_t >= res.date_f && re.date_t <= res.date_t) || (re.date_f <= res.date_f && re.date_t >= res.date_t))
                    {
                        bookedRoom = res.room_id;
                    }
                }
            }
            // Saving needs a matched user and no overlap; bookedRoom keeps its initial 0 when
            // nothing overlapped.
            if (re.user_id != 0 && re.room_id!=bookedRoom)
            {
                Db.reservations.InsertOnSubmit(re);
                Db.SubmitChanges();
                ViewBag.date_f = re.date_f;
                ViewBag.date_t = re.date_t;
                TempData["notice"] = "Room No. "+re.room_id +" is successfully booked from "+sd +" to "+se;
            }
            else
            {
                TempData["notice"] = "Room is already booked.";
            }
            // Looks up the nightly price string of the requested room for the bill.
            foreach (Room room in r)
            {
                if (room.Id==re.room_id)
                {
                    price = room.price;
                }
            }
            // Whole days between the dates; a same-day stay counts as one night, so 3 nights at
            // price 100 gives 300.
            int nights = (re.date_t - re.date_f).Days;
             if(nights==0)
            {
                nights = 1;
            }
                int bill = nights * int.Parse(price);
            TempData["bill"] = "Your total bill is"+bill;
            // TempData survives this redirect, so the book page can show the notice and bill.
            return RedirectToAction ("book");
        }

        public ActionResult bill()
        {
                return View();
        }
        public ActionResult about()
        {
            return View();
        }

        [HttpPost]
        public ActionResult successfulsignup(user us)
        {
         CalmebexDataContext Db = new CalmebexDataContext();
            // All six text fields must be present before the user is stored.
            if(us.firstname != null && us.lastname != null && us.email != null && us.address != null && us.cnic != null && us.sex != null)
            {
                
                if(us.mobile.ToString() !=null)
                {
                    Db.users.InsertOnSubmit(us);
                    Db.SubmitChanges();
                    // Stores us.Id as read after SubmitChanges completes.
                    Session["Id"] = us.Id;
                    return RedirectToAction("Index");
                }
            }

            return RedirectToAction("signup");


        }

        public ActionResult successfullogin(user us)
        {
          

            CalmebexDataContext Db = new CalmebexDataContext();
            var u = Db.users.ToList();
            // Each stored user is compared with trimmed email and password; a match fills ViewBag
            // and shows the profile with check set to 1.
            foreach (user us1 in u)
            {
                if ((us.email == us1.email.Trim()) && (us.password == us1.password.Trim()))
                {
                    Session["email"] = us1.email;
                    Session["check"] = 1;
                    ViewBag.firstname = us1.firstname;
                    ViewBag.lastname = us1.lastname;
                    ViewBag.email =us1.email;
                        ViewBag.mobile =us1.mobile;
                    ViewBag.address =us1.address;
                    ViewBag.cnic =us1.cnic;
                   
                    return View ("profile", ViewBag);
                }
               
                else if((us.email== ConfigurationManager.AppSettings["AdminEmail"] )&& (us.password == ConfigurationManager.AppSettings["AdminPassword"]))
                {
                    Session["check"] = 2;
                    Session["email"] = ConfigurationManager.AppSettings["AdminEmail"];
                    return View("~/Views/Admin/Index.cshtml"); 
                }  
                else
                {
                    // A non-matching row clears the flag, but a later row can still match and
                    // return.
                    Session["check"] = null;
                }  
            }
            
            Db.SubmitChanges();
            return RedirectToAction("login");

        }
    }
   
}
